/*
 * Maps the back key, reported as Escape, to closing the top popup, or else the side view, and with
 * neither open it shows the close-game popup. It does nothing while that popup is showing.
 */
using UnityEngine;
using Ralbevel;

public class AndroidBackButtonListener : MonoBehaviour
{
	[PublicForEditor] public CloseGamePopup closeGamePopup;

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape)) {
			BackButtonPressed();
		}
	}

	void BackButtonPressed()
	{
		if (ViewManager.instance.currentPopupView != closeGamePopup) {
			if (ViewManager.instance.currentPopupView != null) {
				ViewManager.instance.ClosePopup();
			} else if (ViewManager.instance.currentSideView != null) {
				ViewManager.instance.CloseSideView();
			} else {
				ViewManager.instance.ShowPopup(closeGamePopup);
			}
		}
	}
}
