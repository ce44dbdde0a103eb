/*
 * Shows the daily gem that is due; its take button gives it through DailyGemManager, which also
 * sets the date of the next one, and closes the popup.
 */
using UnityEngine;
using Ralbevel;

public class DailyGemPopup : View
{
	[PublicForEditor] public GemModelChanger gemModelChanger;
	[PublicForEditor] public Button takeButton;

	void Awake()
	{
		takeButton.clicked += TakeGem;
	}

	public override void WasShown()
	{
		gemModelChanger.ChangeTo(DailyGemManager.instance.nextDailyGemType);
		gemModelChanger.FixGemTransform(2.0f);
	}

	void TakeGem()
	{
		// Checked again on click, as the shop's daily gem entry may have given it already.
		if (DailyGemManager.instance.dailyDiamondDatePassed) {
			DailyGemManager.instance.GiveGemAndSetNewDate();
		}
		ViewManager.instance.ClosePopup();
	}

	public override float GetViewWidth()
	{
		return 12.5f;
	}
}
