/*
 * Shown when the player has no lives left: counts down the time to the next life, and its close
 * button closes it. With no lives no level starts: closed over a level, it leads back to the map.
 */
using System;
using UnityEngine;
using Ralbevel;

public class NoLivesPopup : View
{
	[PublicForEditor] public LifeReplenishment lifeReplenishment;
	[PublicForEditor] public MenuText timerText;
	[PublicForEditor] public Button closeButton;
	[PublicForEditor] public LifeManager lifeManager;
	[PublicForEditor] public LevelMenu levelMenu;

	void Awake()
	{
		closeButton.clicked += () => ViewManager.instance.ClosePopup();
	}

	void Update()
	{
		// Rounded up so the countdown never shows zero while time remains.
		double? seconds = lifeReplenishment.secondsUntilNextLife;
		int wholeSeconds = seconds == null ? 0 : (int)Math.Ceiling(Math.Max(0.0, seconds.Value));
		timerText.SetText(TimeFormatter.TotalSecondsToHourMinuteSeconds(wholeSeconds));
	}

	public override void WasRemoved()
	{
		if (lifeManager.lives == 0 && ViewManager.instance.currentBaseView is GameView)
		{
			ViewManager.instance.SetBaseView(levelMenu);
		}
	}

	public override float GetViewWidth()
	{
		return 12.5f;
	}
}
