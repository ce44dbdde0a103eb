/*
 * Tracks which threshold rewards of a fixed set of achievements the player has claimed, and keeps
 * those claims in a JSON file. Each Achievement pairs a Metric with Rewards in ascending threshold
 * order. PeekRewardOrNull offers the first unclaimed reward whose threshold the metric's current
 * value has reached; ConsumeReward records that reward, rewrites the file and raises
 * onRewardConsumed. Claims live in obtainedRewards, keyed by achievement ID, which the constructor
 * fills with empty sets and then with what TryLoadSavedState reads from the file.
 * AchievementBuilder assembles achievements and logs any spec whose thresholds or reward IDs break
 * the order and uniqueness these lookups depend on.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class AchievementTracker
{
    public AchievementTracker(string savedStatePath, PlayerStats stats, Achievement[] achievements)
    {
        this.savedStatePath = savedStatePath;
        this.stats = stats;
        _achievements = achievements;
        // Every achievement gets an empty claim set before loading, so later lookups by ID never
        // miss for achievements passed in here. Two achievements with the same ID make
        // Dictionary.Add throw.
        obtainedRewards = new Dictionary<AchievementId, HashSet<RewardId>>();
        foreach (var achievement in achievements)
        {
            obtainedRewards.Add(achievement.id, new HashSet<RewardId>());
        }

        // Loading runs last because it fills the sets created just above.
        TryLoadSavedState();
    }

    public IEnumerable<Achievement> achievements => _achievements;

    public delegate void OnRewardConsumed(Achievement achievement, Reward reward);
    public event OnRewardConsumed onRewardConsumed = (a,b) => {};

    public bool HasPendingRewards()
    {
        // True when at least one achievement has a reward that is reachable now and not yet
        // claimed.
        return achievements.Any(a => PeekRewardOrNull(a) != null);
    }

    // What to give to the user next, or null if there's nothing to give yet.
    public Reward PeekRewardOrNull(Achievement achievement)
    {
        // The indexer throws KeyNotFoundException for an achievement whose ID was not given to
        // this tracker.
        var obtained = obtainedRewards[achievement.id];
        long metricValue = achievement.metric.value;
        // The scan follows array order, so rewards must be sorted by threshold for the lowest one
        // to come first. Example: thresholds 2, 3 and 4, metric value 3, reward 1 already claimed:
        // reward 1 is skipped, reward 2 is returned, and reward 3 is not yet reached.
        return achievement.rewards
            .FirstOrDefault(r => !obtained.Contains(r.id) && metricValue >= r.metricThreshold);
    }

    // Apply the reward that PeekRewardOrNull would have returned, if there 
    // was a reward to give.
    public void ConsumeReward(Achievement achievement)
    {
        var rewardOrNull = PeekRewardOrNull(achievement);
        if (rewardOrNull == null)
        {
            Debug.LogError("No reward to consume for achievement " + achievement.id);
            return;
        }
        var reward = rewardOrNull;
        // The claim is saved before listeners run, so a listener that reads tracker state or
        // throws cannot undo it.
        obtainedRewards[achievement.id].Add(reward.id);

        SaveState();
        // The event is passed through Exceptions.LogAndSwallowExceptions, so a listener's
        // exception does not propagate out of ConsumeReward.
        Exceptions.LogAndSwallowExceptions(() => { onRewardConsumed(achievement, reward); });
    }

    public int GetNumRewardThresholdsCrossed()
    {
        // Counts every reached threshold, whether claimed or not. Example: two achievements, one
        // at value 5 with thresholds 3, 5 and 10 (two reached) and one at value 0 with threshold 1
        // (none reached), give 2.
        int thresholdsCrossed = 0;
        foreach (var achievement in achievements)
        {
            long value = achievement.metric.value;
            foreach (var reward in achievement.rewards)
            {
                if (value >= reward.metricThreshold)
                    thresholdsCrossed++;
            }
        }
        return thresholdsCrossed;
    }

    // Return the next reward that can be given, or the next reward not yet
    // reached, or the last reward if every threshold has been crossed.
    public void GetNextOrLastReward(Achievement achievement, out Reward reward)
    {
        var rewardOrNull = PeekRewardOrNull(achievement);
        if (rewardOrNull != null)
        {
            reward = rewardOrNull;
        }
        else
        {
            // No reward is claimable here, so every reached reward is already claimed. The first
            // threshold above the value is therefore the next goal.
            long value = achievement.metric.value;
            foreach (var candidateReward in achievement.rewards)
            {
                if (value < candidateReward.metricThreshold)
                {
                    reward = candidateReward;
                    return;
                }
            }
            // Every threshold has been reached and claimed. An achievement with no rewards makes
            // Last() throw InvalidOperationException.
            reward = achievement.rewards.Last();
        }
    }

    /// <summary>
    /// Used as a dictionary key. Struct equality compares the name field, so two IDs built from the
    /// same string match.
    /// </summary>
    public struct AchievementId
    {
        public readonly string name;
        public AchievementId(string name) { this.name = name; }
        public override string ToString() { return "AchievementId(" + name + ")"; }
    }

    public class Achievement
    {
        public readonly AchievementId id;
        public readonly Metric metric;
        public readonly Reward[] rewards;

        public Achievement(AchievementId id, Metric metric, Reward[] rewards)
        {
            this.id = id;
            this.metric = metric;
            this.rewards = rewards;
        }

        public string TranslatedDescription(long targetValue)
        {
            // Example: an ID named "wordsSolved" looks up the key
            // "%achievement_desc_wordsSolved%", with targetValue passed through to the translator.
            var key = "%achievement_desc_" + id.name + "%";
            return Translate.instance.TranslateText(key, targetValue);
        }

        public Achievement WithOnlyThisReward(Reward reward)
        {
            // Keeps the same ID and the same Metric object, so the copy follows the same live
            // value but offers only one reward.
            return new Achievement(id, metric, new[] { reward });
        }
    }

    public struct RewardId
    {
        public readonly int num;
        public RewardId(int num) { this.num = num; }
        public override string ToString() { return "RewardId(" + num + ")"; }
    }

    public class Reward
    {
        public readonly RewardId id;
        /// <summary>
        /// Compared against the metric value with &gt;=, so a value equal to the threshold counts
        /// as reached.
        /// </summary>
        public readonly long metricThreshold;
        public readonly Gem.Type gemType;
        public readonly int gemCount;

        public Reward(RewardId rewardId, long metricThreshold, Gem.Type gem, int gemCount)
        {
            this.id = rewardId;
            this.metricThreshold = metricThreshold;
            this.gemType = gem;
            this.gemCount = gemCount;
        }
      
        public override string ToString() { return "Reward(" + id + ", ...)"; }
    }

    public class AchievementBuilder
    {
        private readonly AchievementId id;
        private readonly Metric metric;
        private HashSet<RewardId> rewardIdsUsed = new HashSet<RewardId>();
        private List<Reward> rewards = new List<Reward>();

        public AchievementBuilder(string id, Metric metric)
        {
            this.id = new AchievementId(id);
            this.metric = metric;
        }

        public AchievementBuilder AddReward(long threshold, RewardId rewardId, Gem.Type gem, int gemCount)
        {
            // Compares only against the previous reward, which is enough to reject a descending or
            // repeated threshold when rewards are added one at a time. The error is only logged
            // and the reward is still added.
            if (rewards.Count > 0 && rewards[rewards.Count - 1].metricThreshold >= threshold)
            {
                Debug.LogError("Bad achievement spec: thresholds should be given in " +
                               "ascending order with no duplicates");
            }
            // HashSet.Add returns false for an ID already present. A reused ID would make claiming
            // one reward mark both as claimed.
            if (!rewardIdsUsed.Add(rewardId))
            {
                Debug.LogError("Bad achievement spec: reward ID " + rewardId.num + " reused.");
            }
            rewards.Add(new Reward(rewardId, threshold, gem, gemCount));
            return this;
        }

        public Achievement Build()
        {
            // Copies the list, so calling AddReward after Build does not change an achievement
            // that was already built.
            return new Achievement(id, metric, rewards.ToArray());
        }
    }

    // State management.

    private readonly string savedStatePath;
    /// <summary>
    /// The stats passed to the constructor. This class only exposes the field; each achievement
    /// reads its own Metric.
    /// </summary>
    public readonly PlayerStats stats;
    private readonly Achievement[] _achievements;
    // The set of the rewards of each achievement that have been consumed.
    private Dictionary<AchievementId, HashSet<RewardId>> obtainedRewards;

    [Serializable]
    private struct SavedReward
    {
        // Achievement ID
        [SerializeField] public string achievementId;
        // Reward ID
        [SerializeField] public int rewardId;
    }

    [Serializable]
    private struct SavedState
    {
        [SerializeField] public SavedReward[] obtainedRewards;
    }

    /// <summary>
    /// Holds the JSON last written, so an unchanged state is not written twice. Loading does not
    /// set it, so the first save after construction always writes.
    /// </summary>
    private string lastPersistedState = string.Empty;

    private Reward SavedRewardToReward(SavedReward sr)
    {
        // Matches by name and reward number, the two fields kept in the save file. Returns null,
        // with a warning, when either one is no longer defined.
        var achievement = achievements.FirstOrDefault(a => a.id.name == sr.achievementId);
        if (achievement == null)
        {
            Debug.LogWarning("Enqueued achievement ID does not exist: " + sr.achievementId);
            return null;
        }
        var reward = achievement.rewards.FirstOrDefault(r => r.id.num == sr.rewardId);
        if (reward == null)
        {
            Debug.LogWarning("Enqueued achievement reward does not exist for achievement "
                            + sr.achievementId + ": " + sr.rewardId);
        }
        return reward;
    }

    private void SaveState()
    {
        // Unity's JsonUtility does not support generic collections (List),
        // so we convert to an array.
        var savedRewards = new List<SavedReward>();
        // Flattens the per-achievement sets into one (achievement name, reward number) pair per
        // claimed reward.
        foreach (var kv in obtainedRewards)
        {
            foreach (var id in kv.Value)
            {
                savedRewards.Add(new SavedReward { achievementId = kv.Key.name, rewardId = id.num });
            }
        }

        var state = new SavedState() { obtainedRewards = savedRewards.ToArray() };

        // JSON for a class with an array instance field: 
        //   string JsonUtility.ToJson( any object )
        var jsonString = JsonUtility.ToJson(state);

        // Save JSON object to file.
        if (jsonString != lastPersistedState)
        {
            // The whole file is replaced on each write, so the file holds only the full latest
            // state.
            File.WriteAllText(savedStatePath, jsonString, Encoding.UTF8);
            lastPersistedState = jsonString;
        }
    }

    private void TryLoadSavedState()
    {
        // This function could be called multiple times.
        foreach (var rewardIds in obtainedRewards.Values)
        {
            // Clears in place rather than replacing the sets, so every achievement keeps its entry
            // even when the file is missing or can't be read.
            rewardIds.Clear();
        }

        if (!File.Exists(savedStatePath))
            return;

        try
        {
            // Get JSON from file.
            var fileContents = File.ReadAllText(savedStatePath, Encoding.UTF8);
            var savedState = JsonUtility.FromJson<SavedState>(fileContents);
            // FromJson can leave the array null when the file has no such field, and the claim
            // sets then stay empty.
            if (savedState.obtainedRewards != null)
            {
                foreach (var sr in savedState.obtainedRewards)
                {
                    HashSet<RewardId> rewardsForAchievement;
                    if (obtainedRewards.TryGetValue(new AchievementId(sr.achievementId), out rewardsForAchievement))
                    {
                        // Reward numbers are not checked against the achievement's rewards, so a
                        // stale number is stored but matches nothing in PeekRewardOrNull.
                        rewardsForAchievement.Add(new RewardId(sr.rewardId));
                    }
                    else
                    {
                        Debug.LogWarning("Saved reward's achievement not found: " + sr.achievementId);
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            // Any read or parse failure is logged. Claims added before the failure are kept.
            Debug.LogError("Failed to load AchievementTracker state: " + e);
        }
    }
}
