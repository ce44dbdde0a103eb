/*
 * Popup view with a fixed width. Its optional dismiss button closes the top popup; without a
 * button, other code must close it.
 */
using UnityEngine;

// One of very few popups that can be shown on current frame
// it opens up on the currently active window/background
public class GenericGlobalPopup : View {
	
	public Button dismissButtonOrNull;

	// Use this for initialization
	void Start () {
		
		// register events
		if (dismissButtonOrNull != null) {
			dismissButtonOrNull.clicked += delegate {
				ViewManager.instance.ClosePopup();
			};
		}
	}

	public override float GetViewWidth() {
		return 18.5f;
	}
}
