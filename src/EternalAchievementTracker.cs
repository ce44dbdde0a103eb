/*
 * Provides the single, lifelong achievement tracker, built over the permanent player stats and
 * saved to its own JSON file. It defines seven achievements and adds a final achievement whose
 * threshold is the total number of rewards in those seven. That final achievement's metric is kept
 * in step by UpdateNumAchievementsObtained, which runs once at construction and again each time a
 * reward is consumed, before the unlock is sent to analytics. The instance is created lazily and
 * then reused.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Ralbevel;

public class EternalAchievementTracker : AchievementTracker
{
    private static EternalAchievementTracker _instance;

    /// <summary>
    /// The base constructor loads the saved claims before any listener here is added, so loading
    /// raises no events.
    /// </summary>
    private EternalAchievementTracker() : base(
        savedStatePath,
        PlayerStatsFacade.instance.eternalStats,
        CreateAchievements(PlayerStatsFacade.instance.eternalStats))
    {
        UpdateNumAchievementsObtained();
        onRewardConsumed += (achievement, reward) => {
            // Runs before the analytics call, because that event reads the achievementsUnlocked
            // metric, and it must already include the reward just claimed.
            UpdateNumAchievementsObtained();

            Analytics.instance.AchievementUnlocked(achievement, reward);
        };
    }


    // Called after all achievement stat counting is completed.
    // When a new achievement is unlocked, an event is sent soon afterwards,
    // and the event includes one variable learned by reading the value of the
    // achievementsUnlocked metric. For the event to be accurate, we need
    // the metric to already be based on up-to-date state information.
    private void UpdateNumAchievementsObtained()
    {
        // This counts every threshold the metrics have reached, whether its reward has been
        // claimed or not.
        int numAchievementsObtained = GetNumRewardThresholdsCrossed();
        // The same count is written into every game's stats through ForEachGameStats, not only
        // into the eternal stats.
        PlayerStatsFacade.instance.ForEachGameStats(stats => 
            stats.eternalAchievementRewardsObtained.SetValue(numAchievementsObtained));
    }

    private static Achievement[] CreateAchievements(PlayerStats stats)
    {
        var achievements = new List<Achievement>();
        achievements.Add(new AchievementBuilder("mostConsecutiveDaysPlayed", stats.mostConsecutiveDaysPlayed)
            .AddReward(3, RId(1), Gem.Type.Blue, 1)
            .AddReward(5, RId(2), Gem.Type.Pink, 2)
            .AddReward(10, RId(3), Gem.Type.Purple, 1)
            .AddReward(30, RId(4), Gem.Type.Yellow, 1)
            .Build());

        achievements.Add(new AchievementBuilder("levelReached", stats.unlockedLevelIndex)
            .AddReward(10, RId(1), Gem.Type.Pink, 1)
            .AddReward(30, RId(2), Gem.Type.Blue, 2)
            .AddReward(60, RId(3), Gem.Type.Purple, 1)
            .AddReward(100, RId(4), Gem.Type.Yellow, 1)
            .Build()); 

        achievements.Add(new AchievementBuilder("multiplayerGamesPlayed", stats.multiplayerGamesPlayed)
            .AddReward(5, RId(1), Gem.Type.Blue, 1)
            .AddReward(10, RId(2), Gem.Type.Pink, 2)
            .AddReward(30, RId(3), Gem.Type.Purple, 1)
            .AddReward(60, RId(4), Gem.Type.Yellow, 1)
            .Build());

        achievements.Add(new AchievementBuilder("multiplayerGamesWon", stats.multiplayerGamesWon)
            .AddReward(3, RId(1), Gem.Type.Blue, 1)
            .AddReward(8, RId(2), Gem.Type.Pink, 2)
            .AddReward(20, RId(3), Gem.Type.Purple, 1)
            .AddReward(50, RId(4), Gem.Type.Yellow, 1)
            .Build());
        
        achievements.Add(new AchievementBuilder("multiplayerWinStreak", stats.longestMultiplayerWinStreak)
            .AddReward(3, RId(1), Gem.Type.Pink, 2)
            .AddReward(5, RId(2), Gem.Type.Purple, 1)
            .AddReward(7, RId(3), Gem.Type.Yellow, 1)
            .AddReward(10, RId(4), Gem.Type.Yellow, 2)
            .Build());

        achievements.Add(new AchievementBuilder("gemsUsed", stats.gemsUsed)
            .AddReward(3, RId(1), Gem.Type.Pink, 1)
            .AddReward(10, RId(2), Gem.Type.Pink, 2)
            .AddReward(20, RId(3), Gem.Type.Purple, 1)
            .AddReward(40, RId(4), Gem.Type.Yellow, 1)
            .Build());

        achievements.Add(new AchievementBuilder("wordsSolved", stats.wordsSolved)
            .AddReward(100, RId(1), Gem.Type.Blue, 1)
            .AddReward(500, RId(2), Gem.Type.Pink, 2)
            .AddReward(999, RId(3), Gem.Type.Purple, 1)
            .Build()); 

        // Six achievements with four rewards and one with three give 6 × 4 + 3 = 27. The final
        // reward is reached once the count written by UpdateNumAchievementsObtained is 27 or more.
        int totalRewards = achievements.Select(a => a.rewards.Length).Sum();
        achievements.Add(new AchievementBuilder("achievementsUnlocked", stats.eternalAchievementRewardsObtained)
            .AddReward(totalRewards, RId(1), Gem.Type.Green, 5)
            .Build());

        return achievements.ToArray();
    }

    public static EternalAchievementTracker instance
    {
        get 
        {
            EnsureInstanceCreated();
            return _instance;
        }
    }

    public static void EnsureInstanceCreated()
    {
        if (_instance == null)
        {
            _instance = new EternalAchievementTracker();
        }
    }

    private static AchievementTracker.RewardId RId(int num)
    {
        return new AchievementTracker.RewardId(num);
    }

    /// <summary>
    /// A static readonly field is initialized before the private constructor first runs, so the
    /// base constructor receives this path.
    /// </summary>
    static readonly string savedStatePath =
        Application.persistentDataPath + Path.DirectorySeparatorChar + "EternalAchievementTracker.json";
}
