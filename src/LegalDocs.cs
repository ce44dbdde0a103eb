/*
 * Tracks which privacy-policy version the player approved and reports it to the backend.
 * CheckIfPrivacyPolicyApprovalIsNeeded compares the version published at
 * Constants.latestLegalDocsURL with the approved one kept in PlayerPrefs.
 * ApprovePrivacyPolicyVersion records a new approval and posts it. A second PlayerPrefs flag marks
 * whether that post has succeeded, so SaveApprovalInBackendIfChanged can send it again later.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Ralbevel;

public class LegalDocs
{
    public static readonly LegalDocs instance = new LegalDocs();

    /// <summary>
    /// 0 means no version has been approved on this device.
    /// </summary>
    private int approvedPrivacyPolicy {
        get { return PlayerPrefs.GetInt("ApprovedPrivacyPolicy", 0); }
        set {
            PlayerPrefs.SetInt("ApprovedPrivacyPolicy", value);
            PlayerPrefs.Save();
        }
    }

    private bool privacyPolicyApprovalSavedInBackend {
        get { return PlayerPrefs.GetInt("PrivacyPolicyApprovalSavedInBackend", 0) == 0 ? false : true; }
        set {
            PlayerPrefs.SetInt("PrivacyPolicyApprovalSavedInBackend", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public struct ApprovalRequirement
    {
        public int versionToApprove;
    }

    [Serializable]
    public struct LatestLegalDocsResponse
    {
        [SerializeField]
        public PrivacyPolicyInfo privacy_policy;
    }

    [Serializable]
    public struct PrivacyPolicyInfo
    {
        [SerializeField]
        public string url;
        [SerializeField]
        public int version;
    }

    public CoroutineTask<ApprovalRequirement?> CheckIfPrivacyPolicyApprovalIsNeeded()
    {
        return GetLatestLegalDocs()
            .Transform(resp => {
                // Example: approved 2 and published 3 yields versionToApprove 3; approved 3 and
                // published 3 yields null.
                if (resp.privacy_policy.version > approvedPrivacyPolicy) {
                    return new ApprovalRequirement {
                        versionToApprove = resp.privacy_policy.version
                    };
                } else {
                    return (ApprovalRequirement?)null;
                }
            })
            .LogAndRethrowException("fetching latest legal docs")
            .Catch(e => {
                Debug.Log("Failed to fetch latest privacy policy. Showing PP only if none has been shown on this device yet.");
                if (approvedPrivacyPolicy == 0) {
                    return new ApprovalRequirement {
                        versionToApprove = 1
                    };
                }
                return (ApprovalRequirement?)null;
            });
    }

    private CoroutineTask<LatestLegalDocsResponse> GetLatestLegalDocs()
    {
        var httpClient = new HttpClient();
        return httpClient
            .Get(Constants.latestLegalDocsURL, new Deadline(10d))
            .AsJson<LatestLegalDocsResponse>();
    }

    public void ApprovePrivacyPolicyVersion(int version)
    {
        approvedPrivacyPolicy = version;
        // Marked unsaved before posting so the check below sends the new version; the returned
        // task is not kept.
        privacyPolicyApprovalSavedInBackend = false;
        SaveApprovalInBackendIfChanged();
    }

    public CoroutineTask SaveApprovalInBackendIfChanged()
    {
        // Posts only when a version has been approved and is not yet confirmed. The flag turns
        // true only after the post succeeds, so after a failure the next call posts again.
        if (approvedPrivacyPolicy > 0 && !privacyPolicyApprovalSavedInBackend) {
            var httpClient = new HttpClient();
            var form = new WWWForm();
            form.AddField("devid", Player.id);
            form.AddField("doc", "privacy_policy");
            form.AddField("doc_version", approvedPrivacyPolicy);
            return httpClient
                .PostForm(Constants.approveLegalDocURL, form, new Deadline(10d))
                .IgnoreBody()
                .AndThen(() => {
                    privacyPolicyApprovalSavedInBackend = true;
                });
        } else {
            return CoroutineTask.Successful();
        }
    }
}
