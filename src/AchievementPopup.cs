/*
 * Shows completed achievements one at a time as a popup. Each OK press grants the shown reward's
 * gems, consumes that reward in the eternal tracker and moves on to the next achievement with a
 * reward waiting, closing the popup when none is left. The fields achievementBeingShown and
 * rewardBeingShown carry the current choice from ShowNextAchievementIfAny to the OK handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Ralbevel;

using Object = UnityEngine.Object;

public class AchievementPopup : View
{
	[PublicForEditor] public MenuText taskTitle;
	[PublicForEditor] public GemModelChanger gemModelChanger;
	[PublicForEditor] public GUIButton okButton;
	[PublicForEditor] public GameObject okButtonContainer;

	void Start()
	{
		okButton.clicked += () => {
			Player.AddGem(rewardBeingShown.gemType, rewardBeingShown.gemCount);
			EternalAchievementTracker.instance.ConsumeReward(achievementBeingShown);
			AudioManager.instance.PlayGemDropped();
			if (!ShowNextAchievementIfAny()) {
				ViewManager.instance.ClosePopup();
			}
		};
	}

	public override void WasShown()
	{
		// Opening with nothing to claim is logged as an error and the popup closes at once.
		if (!ShowNextAchievementIfAny()) {
			Debug.LogError("AchievementPopup shown but no completed achievements found");
			ViewManager.instance.ClosePopup();
		}
	}

	AchievementTracker.Achievement achievementBeingShown;
	AchievementTracker.Reward rewardBeingShown;

	bool ShowNextAchievementIfAny()
	{
		AchievementTracker.Achievement newAchievement = null;
		AchievementTracker.Reward newReward = null;
		// Scans achievements in tracker order and stops at the first one whose reward can be
		// peeked. If none has one, the fields end up holding the last achievement (or null when
		// there are none) and a null reward.
		foreach (var achievement in EternalAchievementTracker.instance.achievements) {
			newAchievement = achievement;
			newReward = EternalAchievementTracker.instance.PeekRewardOrNull(newAchievement);
			if (newReward != null) {
				break;
			}
		}
		achievementBeingShown = newAchievement;
		rewardBeingShown = newReward;

		if (newReward == null) {
			return false;
		}

		string achievementUnlockedText = Translate.instance.TranslateText("%achievement_unlocked%");
		string achievementDescription = newAchievement.TranslatedDescription(newReward.metricThreshold);
		taskTitle.SetText(achievementUnlockedText + "\n" + achievementDescription);

		gemModelChanger.ChangeTo(newReward.gemType);
		gemModelChanger.FixGemTransform(2.0f);

		return true;
	}

	public override float GetViewWidth()
	{
		Camera camera = transform.GetComponentInParent<Canvas>().worldCamera;
		return 2.0f * camera.orthographicSize * camera.aspect;
	}
}
