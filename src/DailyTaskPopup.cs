/*
 * Shows DailyTaskTracker's current task: what to do, the progress towards it, the gem it rewards
 * and the time left. A task that has run out without a reward to give is renewed first. When the
 * task is met, the take button gives the gem and marks the reward consumed.
 */
using System;
using UnityEngine;
using Ralbevel;

public class DailyTaskPopup : View
{
	[PublicForEditor] public MenuText taskText;
	[PublicForEditor] public MenuText progressText;
	[PublicForEditor] public MenuText timeLeftText;
	[PublicForEditor] public GemModelChanger gemModelChanger;
	[PublicForEditor] public Button takeRewardButton;
	[PublicForEditor] public Button closeButton;

	void Awake()
	{
		takeRewardButton.clicked += TakeReward;
		closeButton.clicked += () => ViewManager.instance.ClosePopup();
	}

	public override void WasShown()
	{
		RenewTaskIfExpired();
		ShowTask();
	}

	void Update()
	{
		timeLeftText.SetText(TimeFormatter.TotalSecondsToHourMinuteSeconds(DailyTaskTracker.instance.secondsLeft));
	}

	void ShowTask()
	{
		DailyTaskTracker.DailyTask task = DailyTaskTracker.instance.currentTask;
		long target = task.reward.metricThreshold;
		taskText.SetText(task.achievement.TranslatedDescription(target));
		progressText.SetText(Math.Min(task.achievement.metric.value, target) + " / " + target);

		gemModelChanger.ChangeTo(task.reward.gemType);
		gemModelChanger.FixGemTransform(2.0f);

		takeRewardButton.gameObject.SetActive(DailyTaskTracker.instance.tracker.HasPendingRewards());
	}

	void TakeReward()
	{
		DailyTaskTracker dailyTasks = DailyTaskTracker.instance;
		if (dailyTasks.tracker.HasPendingRewards()) {
			AchievementTracker.Reward reward = dailyTasks.currentTask.reward;
			Player.AddGem(reward.gemType, reward.gemCount);
			dailyTasks.tracker.ConsumeReward(dailyTasks.currentTask.achievement);
			AudioManager.instance.PlayGemDropped();
			RenewTaskIfExpired();
		}
		ViewManager.instance.ClosePopup();
	}

	static void RenewTaskIfExpired()
	{
		if (DailyTaskTracker.instance.currentTaskHasExpiredWithoutPendingReward) {
			DailyTaskTracker.instance.SetNewTaskAndResetStats();
		}
	}

	public override float GetViewWidth()
	{
		return 12.5f;
	}
}
