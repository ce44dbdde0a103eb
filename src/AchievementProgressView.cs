/*
 * Drives one achievement row: it shows progress toward the next (or last) reward threshold, a take
 * button, and a gem model matching that reward. The button is interactable only while a reward can
 * be peeked and progress has reached the threshold. Init stores the tracker and achievement and
 * subscribes to the tracker's stat changes, so every stateful metric change refreshes the row;
 * OnDestroy unsubscribes. Gem changes, the reward animation and the rewardWasTaken event all run
 * through one coroutine queue, so they play in order after any animation already in progress.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Ralbevel;

public class AchievementProgressView : MonoBehaviour
{
	[PublicForEditor] public GemModelChanger gemChanger;
	[PublicForEditor] public MenuText descriptionText;
	[PublicForEditor] public MenuText progressText;
	[PublicForEditor] public ProgressBar progressBar;
	[PublicForEditor] public UnityEngine.UI.Button getRewardButton;
	[PublicForEditor] public ParticleSystem gemVanishEffect;

	public event Action rewardWasTaken = () => {};

	bool destroyed {
		get {
			// Unity's overloaded == reports a destroyed object as null, so this becomes true once
			// the component is destroyed; queued actions check it before touching the gem.
			return this == null;
		}
	}

	AchievementTracker tracker;
	AchievementTracker.Achievement achievement;

	CoroutineQueue gemAnimationQueue = new CoroutineQueue();

	public bool isOfferingReward {
		get { return getRewardButton.interactable; }
	}

	void OnEnable()
	{
		// tracker is null until Init, so the enable that comes before Init skips the refresh.
		if (tracker != null) {
			UpdateProgress();
		}
	}

	void OnDestroy()
	{
		ClearListeners();
	}

	public void Init(AchievementTracker tracker, AchievementTracker.Achievement achievement)
	{
		this.tracker = tracker;
		this.achievement = achievement;
		SetUpListeners();

		UpdateProgress();

		// Gems are added first, then the grow animation and the event are queued, and only then is
		// the reward consumed. UpdateProgress then sees the next reward and queues its gem change
		// after the animation.
		getRewardButton.onClick.AddListener(() => {
			var reward = tracker.PeekRewardOrNull(achievement);
			if (reward != null) {
				Player.AddGem(reward.gemType, reward.gemCount);
				EnqueueGiveRewardAnimation(reward);
				EnqueueRewardWasTakenCallback();
				tracker.ConsumeReward(achievement);
				UpdateProgress();
			} else {
				Debug.LogError("Achievement get reward button clicked even though there was no reward");
			}
		});
	}

	void SetUpListeners()
	{
		tracker.stats.onStatefulMetricChange += UpdateProgress;
	}

	void ClearListeners()
	{
		tracker.stats.onStatefulMetricChange -= UpdateProgress;
	}

	void UpdateProgress()
	{
		AchievementTracker.Reward nextOrLastReward;
		tracker.GetNextOrLastReward(achievement, out nextOrLastReward);
		EnqueueGemChange(nextOrLastReward.gemType);

		long currentProgress = achievement.metric.value;
		long target = nextOrLastReward.metricThreshold;
		// Clamped ratio: 7 of 10 fills 0.7; 12 of 10 fills 1.
		progressBar.progress = Mathf.Clamp01((float)currentProgress / (float)target);
		descriptionText.SetText(achievement.TranslatedDescription(target));

		TextMesh textMesh = progressText.GetComponent<TextMesh>();
		var availableReward = tracker.PeekRewardOrNull(achievement);
		if (currentProgress >= target && availableReward != null) {
			getRewardButton.interactable = true;
			progressText.SetText(Translate.instance.TranslateText("%achievements_take_button%"));
			textMesh.characterSize = 0.18f;
		} else {
			getRewardButton.interactable = false;
			// A reached threshold with no reward left to peek shows the done text in smaller
			// characters.
			if (currentProgress < target) {
				progressText.SetText(currentProgress + "/" + target);
				textMesh.characterSize = 0.18f;
			} else {
				progressText.SetText(Translate.instance.TranslateText("%achievement_done%"));
				textMesh.characterSize = 0.14f;
			}
		}
	}

	void EnqueueGemChange(Gem.Type gemType)
	{
		EnqueueGemAnimationActionUnlessDestroyed(() => {
			gemChanger.ChangeTo(gemType);
			gemChanger.FixGemTransform(1.0f);
		});
	}

	void EnqueueGiveRewardAnimation(AchievementTracker.Reward reward)
	{
		EnqueueGemAnimationActionUnlessDestroyed(() =>
			CoroutineTask.Start(done => ShowGivingRewardCoroutine(reward, done)));
	}

	void EnqueueRewardWasTakenCallback()
	{
		EnqueueGemAnimationActionUnlessDestroyed(() => rewardWasTaken());
	}

	void EnqueueGemAnimationActionUnlessDestroyed(Action action)
	{
		gemAnimationQueue.EnqueueSync(() => {
			if (!destroyed) {
				action();
			}
		});
	}

	void EnqueueGemAnimationActionUnlessDestroyed(Func<CoroutineTask> action)
	{
		gemAnimationQueue.EnqueueAsync(() => {
			return !destroyed ? action() : CoroutineTask.Successful();
		});
	}

	IEnumerator ShowGivingRewardCoroutine(AchievementTracker.Reward reward, Action done)
	{
		try {
			for (int i = 0; i < reward.gemCount; i++) {
				gemVanishEffect.Play();
				gemChanger.GetComponent<Animator>().Play("achievementGemGrow", 0);
				AudioManager.instance.PlayGemDropped();
				yield return new WaitForSeconds(0.3f);
			}
			if (!destroyed && gemChanger.currentGem != null) {
				gemChanger.currentGem.transform.localScale = Vector3.one;
			}
		} finally {
			// Runs in finally so the queue moves on even if a step throws.
			done();
		}
	}
}
