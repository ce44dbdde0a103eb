/*
 * The Preload scene's privacy policy popup. Preloader sets the approval it needs; the popup
 * shows the policy text for that version, and its approve button records the approval through
 * LegalDocs and raises onApproved.
 */
using System;
using UnityEngine;

public class PrivacyPolicyPopup : MonoBehaviour {
    public TextMesh policyText;
    public Button approveButton;

    /// <summary>
    /// Null when the approved version is already the latest.
    /// </summary>
    public LegalDocs.ApprovalRequirement? approvalRequirement;

    public bool needsToBeShown {
        get { return approvalRequirement != null; }
    }

    public event Action onApproved = delegate { };

    void Awake() {
        approveButton.clicked += Approve;
    }

    void OnEnable() {
        if (approvalRequirement != null) {
            policyText.text = Translate.instance.TranslateText("%privacy_policy_text%", approvalRequirement.Value.versionToApprove);
        }
    }

    void Approve() {
        // Cleared on approval, so a second tap approves nothing and raises nothing.
        if (approvalRequirement == null) {
            return;
        }
        LegalDocs.instance.ApprovePrivacyPolicyVersion(approvalRequirement.Value.versionToApprove);
        approvalRequirement = null;
        onApproved();
    }
}
