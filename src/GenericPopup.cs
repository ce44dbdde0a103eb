/*
 * Standalone popup that is shown and hidden by activating its GameObject. Optional callbacks run
 * before each show and each hide, and both the OK and close buttons just hide it.
 */
using UnityEngine;

public class GenericPopup : MonoBehaviour {

	public delegate void VoidEvent();

	public Button okButton;
	public Button closeButton;

	public VoidEvent OnShow;
	public VoidEvent OnHide;

	void Awake () {
		if (okButton != null) {
			okButton.clicked += Hide;
		}

		if (closeButton != null) {
			closeButton.clicked += Hide;
		}
	}

	public void Show() {
		if (OnShow != null) {
			OnShow();
		}

		gameObject.SetActive(true);
	}

	public void Hide() {
		if (OnHide != null) {
			OnHide();
		}

		gameObject.SetActive(false);
	}
}
