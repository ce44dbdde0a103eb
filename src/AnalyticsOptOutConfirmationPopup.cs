/*
 * Asks the user to confirm a permanent analytics opt-out. Yes shows a connecting popup and
 * requests the opt-out, then shows a done popup or an error popup.
 */
using System;
using UnityEngine;

using Object = UnityEngine.Object;

public class AnalyticsOptOutConfirmationPopup : View
{
	public Button yesButton;
	public Button noButton;
	public View connectingPopup;
	public View analyticsOptOutDonePopup;
	public View analyticsOptOutConnectionErrorPopup;

	void Start()
	{
		yesButton.clicked += ExecuteOptOut;
		noButton.clicked += () => ViewManager.instance.ClosePopup();
	}

	void ExecuteOptOut()
	{
		ViewManager.instance.ShowPopup(connectingPopup);
		Analytics.instance.OptOutPermanently().LogAndRethrowException("opting out of analytics").WhenComplete(() => {
			CloseConnectingPopupAndThisPopup();
			ViewManager.instance.ShowPopup(analyticsOptOutDonePopup);
		}, _ => {
			CloseConnectingPopupAndThisPopup();
			ViewManager.instance.ShowPopup(analyticsOptOutConnectionErrorPopup);
		});
	}

	void CloseConnectingPopupAndThisPopup()
	{
		// The connecting popup was shown on top of this one, so it is closed first and this
		// confirmation second.
		ViewManager.instance.ClosePopup();
		ViewManager.instance.ClosePopup();
	}

	public override float GetViewWidth()
	{
		return 18.5f;
	}
}
