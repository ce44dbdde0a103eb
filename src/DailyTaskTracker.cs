/*
 * Picks one short-lived task for the player at random, from single-reward variants of a few
 * daily-stat achievements, and rewards completing it within its time window. The lazily created
 * singleton keeps the chosen task and its expiry in one JSON file, and hands progress tracking to
 * an AchievementTracker that saves its claims to a second file. At startup the constructor
 * restores a saved task when it still matches one of the possible tasks; otherwise, and whenever
 * SetNewTaskAndResetStats is called, it clears the daily stats, deletes the tracker's file and
 * picks a new task. SetTask is the single place that rebuilds the tracker, wires its reward event
 * to this class's event and to analytics, and saves the choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using UnityEngine;
using Ralbevel;

// A mechanism to select one challenging task every ~day.
public class DailyTaskTracker
{
    private static DailyTaskTracker _instance;

    public static DailyTaskTracker instance
    {
        get 
        {
            // Created on first access and kept for the rest of the process.
            EnsureInstanceCreated();
            return _instance;
        }
    }

    public static void EnsureInstanceCreated()
    {
        if (_instance == null)
        {
            _instance = new DailyTaskTracker();
        }
    }

    public event Action onNewDailyTaskCreated = () => {};
    public event Action onRewardConsumed = () => {};

    public class DailyTask
    {
        public readonly AchievementTracker.Achievement achievement;

        internal DailyTask(AchievementTracker.Achievement achievement)
        {
            this.achievement = achievement;
        }

        /// <summary>
        /// Each task's achievement is built with exactly one reward, so index 0 is that reward.
        /// </summary>
        public AchievementTracker.Reward reward => achievement.rewards[0];
    }

    // Created when current day's task is selected.
    public AchievementTracker tracker { get; private set; }

    // Created when current day's task is selected.
    public DailyTask currentTask { get; private set; }
    /// <summary>
    /// The tracker holds one achievement with one reward, so any crossed threshold means the task's
    /// goal has been reached.
    /// </summary>
    public bool currentTaskAchieved => tracker.GetNumRewardThresholdsCrossed() > 0;
    /// <summary>
    /// True only once the goal has been reached and its single reward is no longer pending, which
    /// means it has been claimed.
    /// </summary>
    public bool currentTaskRewardConsumed => currentTaskAchieved && !tracker.HasPendingRewards();

    public int secondsLeft
    {
        get
        {
            long now = (long) TimeUtils.GetCurrentUnixTimestampSeconds();
            // Clamped at 0, so an expired task reads as 0 rather than a negative count. Example:
            // expiry 1000 and now 1300 give 0.
            return Mathf.Max(0, (int) (selectedTaskExpirationTimestamp - now));
        }
    }

    // True if the player ignored the task this time around, so we can give them
    // a new one without the interruption of giving the reward first.
    public bool currentTaskHasExpiredWithoutPendingReward => secondsLeft == 0 && !tracker.HasPendingRewards();

    private readonly PlayerStats stats;
    private readonly DailyTask[] possibleTasks;
    /// <summary>
    /// A Unix time in seconds, restored from the saved state or set 24 hours after a new task is
    /// picked.
    /// </summary>
    private long selectedTaskExpirationTimestamp;

    private DailyTaskTracker()
    {
        stats = PlayerStatsFacade.instance.dailyStats;

        // Five achievements with three rewards each give 15 tasks. The same objects are kept for
        // the instance's lifetime, so tasks can be compared by reference.
        possibleTasks = GetPossibleTasks(stats);

        var state = LoadState();
        if (state.HasValue)
        {
            // The saved state is matched by achievement name and reward number. A saved task that
            // no longer matches any possible task is ignored.
            var matchingTask = possibleTasks.FirstOrDefault(t => 
                t.achievement.id.name == state.Value.achievementId && 
                t.reward.id.num == state.Value.rewardId);
            if (matchingTask != null)
            {
                // The saved expiry is restored as it was, even if it is already past. Callers can
                // detect that case through secondsLeft or
                // currentTaskHasExpiredWithoutPendingReward.
                SetTask(matchingTask, state.Value.expiration);
            }
        }

        // The tracker is still null only when no saved task was restored.
        if (tracker == null)
        {
            SetNewTaskAndResetStats();
        }
    }

    private static DailyTask[] GetPossibleTasks(PlayerStats stats)
    {
        var achievements = new List<AchievementTracker.Achievement>();
        var b = Gem.Type.Blue;
        var p = Gem.Type.Pink;
        var y = Gem.Type.Yellow;
        achievements.Add(new AchievementTracker.AchievementBuilder("multiplayerGamesPlayed", stats.multiplayerGamesPlayed)
            .AddReward(2, RId(1), b, 1)
            .AddReward(3, RId(2), p, 1)
            .AddReward(4, RId(3), y, 1)
            .Build());
        achievements.Add(new AchievementTracker.AchievementBuilder("multiplayerGamesWon", stats.multiplayerGamesWon)
            .AddReward(1, RId(1), b, 1)
            .AddReward(2, RId(2), p, 1)
            .AddReward(3, RId(3), y, 1)
            .Build());
        achievements.Add(new AchievementTracker.AchievementBuilder("longestWordFound", stats.longestWordFound)
            .AddReward(5, RId(1), b, 1)
            .AddReward(6, RId(2), p, 1)
            .AddReward(7, RId(3), y, 1)
            .Build());
        achievements.Add(new AchievementTracker.AchievementBuilder("wordsSolved", stats.wordsSolved)
            .AddReward(20, RId(1), b, 1)
            .AddReward(40, RId(2), p, 1)
            .AddReward(60, RId(3), y, 1)
            .Build());
        achievements.Add(new AchievementTracker.AchievementBuilder("newLevelsUnlocked", stats.newLevelsUnlocked)
            .AddReward(2, RId(1), b, 1)
            .AddReward(3, RId(2), p, 1)
            .AddReward(4, RId(3), y, 1)
            .Build());

        // Splits each achievement into one task per reward, so the same metric can yield an easy,
        // a medium or a hard task.
        return achievements.SelectMany(a => a.rewards.Select(r => new DailyTask(a.WithOnlyThisReward(r))))
            .ToArray();
    }

    private static AchievementTracker.RewardId RId(int num)
    {
        return new AchievementTracker.RewardId(num);
    }

    public void SetNewTaskAndResetStats()
    {
        PlayerStatsFacade.instance.ClearDailyStats();
        // The old tracker's claims are deleted before SetTask builds a new tracker, which loads
        // that file in its constructor. In the other order the new task could start with the
        // previous task's reward already marked as claimed.
        File.Delete(trackerSavedStateFilePath);
        SetTask(GetNewRandomTask(), NewExpirationTime());
        onNewDailyTaskCreated();
    }

    private DailyTask GetNewRandomTask()
    {
        // Random tries with rejection, capped at 1000 so a filter that rejects every task cannot
        // loop forever.
        for (int i = 0; i < 1000; i++)
        {
            var newTask = possibleTasks[UnityEngine.Random.Range(0, possibleTasks.Length)];
            if (IsOkTaskToGive(newTask))
                return newTask;
        }
        Debug.LogError("GetNewRandomTask failed to pick a suitable task. Defaulting to first task.");
        return possibleTasks[0];
    }

    private bool IsOkTaskToGive(DailyTask newTask)
    {
        // Reference comparison against the current task, so the same task is not handed out twice
        // in a row.
        if (newTask == currentTask)
            return false;
        if (newTask.achievement.id.name == "newLevelsUnlocked")
        {
            // The level-unlock task is offered only while unlockedLevel is at least 10 and below
            // lastLevelIndex - 5. Example: with a last level index of 100, levels 10 to 94
            // qualify.
            if (Level.unlockedLevel < 10 || Level.unlockedLevel >= Level.lastLevelIndex - 5)
                return false;
        }
        return true;
    }

    private void SetTask(DailyTask newTask, long expiration)
    {
        // Every call builds a fresh tracker over the same file, so the listeners added to a
        // previous tracker stay on that old object only.
        tracker = new AchievementTracker(trackerSavedStateFilePath, stats, new[] { newTask.achievement });
        tracker.onRewardConsumed += (achievement, reward) =>
        {
            onRewardConsumed();
            Analytics.instance.DailyTaskCompleted(achievement, reward);
        };
        currentTask = newTask;
        selectedTaskExpirationTimestamp = expiration;
        // Saved straight away, so a restart brings back the same task and expiry.
        SaveState(new SavedState
        {
            expiration = selectedTaskExpirationTimestamp,
            achievementId = currentTask.achievement.id.name,
            rewardId = currentTask.reward.id.num
        });
    }

    private static long NewExpirationTime()
    {
        // Expiry is 24 hours after the task is picked, not the end of a calendar day.
        return (long) (TimeUtils.GetCurrentUnixTimestampSeconds() + 24 * 3600);
    }

    private void ApplyDeveloperSettings()
    {
        string dailyTaskDevKey = "dev-set-daily-task-expiration";
        if (PlayerPrefs.HasKey(dailyTaskDevKey))
        {
            // The offset in seconds is relative to now and may be negative to expire the task at
            // once. The key is deleted so the setting applies only once.
            int offsetFromNow = PlayerPrefs.GetInt(dailyTaskDevKey);
            PlayerPrefs.DeleteKey(dailyTaskDevKey);
            long expirationTimestamp = (long)TimeUtils.GetCurrentUnixTimestampSeconds() + offsetFromNow;
            SetTask(currentTask, expirationTimestamp);
        }
    }

    // The tracker's persistence is controlled by the tracker, and when it writes
    // its state, it assumes that the full state will be available to read if the
    // file is present.
    // Therefore, make sure to save it in a separate file from the
    // current daily task.
    private static readonly string trackerSavedStateFilePath = 
        Application.persistentDataPath + Path.DirectorySeparatorChar + "DailyTaskTracker.json";
    /// <summary>
    /// Holds only the current task and its expiry, apart from the tracker's own file.
    /// </summary>
    private static readonly string currentDailyTaskFilePath =
        Application.persistentDataPath + Path.DirectorySeparatorChar + "CurrentDailyTask.json";

    [Serializable]
    private struct SavedState
    {
        [SerializeField] public long expiration;
        [SerializeField] public string achievementId;
        [SerializeField] public int rewardId;
    }

    private static SavedState? LoadState()
    {
        try
        {
            if (File.Exists(currentDailyTaskFilePath))
            {
                var fileContents = File.ReadAllText(currentDailyTaskFilePath, Encoding.UTF8);
                // The struct's fields come from the JSON; the caller then checks the names and
                // numbers against the possible tasks.
                return JsonUtility.FromJson<SavedState>(fileContents);
            }
        }
        catch (System.Exception e)
        {
            // A file that can't be read or parsed is logged and treated as having no saved task.
            Debug.LogException(e);
        }
        return null;
    }

    private static void SaveState(SavedState state)
    {
        string jsonString = JsonUtility.ToJson(state);
        File.WriteAllText(currentDailyTaskFilePath, jsonString, Encoding.UTF8);
    }
}
