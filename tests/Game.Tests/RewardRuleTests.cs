/*
 * Checks the rules under rewards and names directly, without the host program, after
 * EngineLoop.Start so that Application and PlayerPrefs are usable. The achievement test raises one
 * metric past two thresholds, takes the rewards in order and reloads the tracker from
 * achievements.json to see that the taken rewards were saved. The daily-task test renews the task
 * a hundred times at each of two unlock levels and then meets and consumes one task. The name test
 * probes local validation at its length limit and with line breaks, blanks and an empty name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The rules under the reward and name jobs: an achievement's thresholds and rewards, the daily
    // task's choice and renewal, and the name checked on the device.
    public class RewardRuleTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the loop is started before every test.
        /// </summary>
        public RewardRuleTests()
        {
            EngineLoop.Start();
        }

        [Fact]
        public void AchievementGivesEachCrossedThresholdsRewardOnceInOrder()
        {
            var stats = new PlayerStats();
            string path = Path.Combine(Application.persistentDataPath, "achievements.json");
            // Thresholds 3 and 10: one blue gem at 3, then two pink gems at 10.
            AchievementTracker.Achievement achievement = new AchievementTracker.AchievementBuilder("wordsSolved", stats.wordsSolved)
                .AddReward(3, new AchievementTracker.RewardId(1), Gem.Type.Blue, 1)
                .AddReward(10, new AchievementTracker.RewardId(2), Gem.Type.Pink, 2)
                .Build();
            var tracker = new AchievementTracker(path, stats, new[] { achievement });
            AchievementTracker.Reward next;

            stats.wordsSolved.SetValue(2);
            // At 2 no threshold is crossed, so the next reward is the first, at 3.
            Assert.False(tracker.HasPendingRewards());
            tracker.GetNextOrLastReward(achievement, out next);
            Assert.Equal(3, next.metricThreshold);

            stats.wordsSolved.SetValue(12);
            // Jumping to 12 crosses both thresholds at once; both rewards wait.
            Assert.Equal(2, tracker.GetNumRewardThresholdsCrossed());
            // Peeking shows the oldest waiting reward without taking it; the second consume then
            // empties the queue.
            Assert.Equal(Gem.Type.Blue, tracker.PeekRewardOrNull(achievement).gemType);
            tracker.ConsumeReward(achievement);
            Assert.Equal(2, tracker.PeekRewardOrNull(achievement).gemCount);
            tracker.ConsumeReward(achievement);
            Assert.False(tracker.HasPendingRewards());
            // Nothing is left to take: a further take changes nothing.
            tracker.ConsumeReward(achievement);
            tracker.GetNextOrLastReward(achievement, out next);
            // Once all rewards are taken, the last reward, at 10, is what is returned.
            Assert.Equal(10, next.metricThreshold);

            // The rewards taken are kept on the device.
            Assert.False(new AchievementTracker(path, stats, new[] { achievement }).HasPendingRewards());
        }

        [Fact]
        public void DailyTaskIsRenewedAsAnotherTaskWithFreshProgressAndADayToGo()
        {
            PlayerPrefs.SetString("Language", "en");
            Player.LoadLanguageCodeFromSettings();
            // Twenty-three levels parsed from minimal level strings give the daily tasks a level
            // list to work with.
            Level.Init(Enumerable.Range(0, 23).Select(i => LevelLoader.ParseLevel("n:L" + i + ";sg:100;d:" + new string('.', 112))).ToArray());
            DailyTaskTracker tasks = DailyTaskTracker.instance;
            PlayerStats daily = PlayerStatsFacade.instance.dailyStats;
            foreach (int unlocked in new[] { 3, 10 })
            {
                Level.unlockedLevel = unlocked;
                var given = new HashSet<string>();
                for (int i = 0; i < 100; i++)
                {
                    DailyTaskTracker.DailyTask previous = tasks.currentTask;
                    // Meeting the threshold makes the reward wait before each renewal, so renewal
                    // is tested from a met task.
                    daily.SetStatefulMetricValue(previous.achievement.id.name, previous.reward.metricThreshold);
                    Assert.True(tasks.tracker.HasPendingRewards());
                    tasks.SetNewTaskAndResetStats();
                    Assert.NotSame(previous, tasks.currentTask);
                    Assert.Equal(0, tasks.currentTask.achievement.metric.value);
                    // Five seconds of slack allow for time passing during the call.
                    Assert.InRange(tasks.secondsLeft, 24 * 3600 - 5, 24 * 3600);
                    given.Add(tasks.currentTask.achievement.id.name);
                }
                // Unlocking levels is asked for only from level 10 on.
                Assert.Equal(unlocked >= 10, given.Contains("newLevelsUnlocked"));
            }

            // A met task's reward waits until taken; the task then runs on to its end.
            DailyTaskTracker.DailyTask task = tasks.currentTask;
            daily.SetStatefulMetricValue(task.achievement.id.name, task.reward.metricThreshold);
            Assert.True(tasks.currentTaskAchieved);
            Assert.False(tasks.currentTaskRewardConsumed);
            tasks.tracker.ConsumeReward(task.achievement);
            Assert.True(tasks.currentTaskRewardConsumed);
            Assert.False(tasks.currentTaskHasExpiredWithoutPendingReward);
        }

        [Fact]
        public void NameIsCheckedForLengthLineBreaksAndBlanks()
        {
            var names = new PlayerNameService();
            // Eighteen characters is the longest name accepted; nineteen is too long.
            Assert.Equal(Backend.NameStatus.OK, names.ValidateNameLocally(new string('a', 18)));
            Assert.Equal(Backend.NameStatus.TooLong, names.ValidateNameLocally(new string('a', 19)));
            Assert.Equal(Backend.NameStatus.Invalid, names.ValidateNameLocally("Ann\nLee"));
            // Whitespace alone, like an empty name or one with a line break, is Invalid rather
            // than TooLong.
            Assert.Equal(Backend.NameStatus.Invalid, names.ValidateNameLocally(" \t "));
            Assert.Equal(Backend.NameStatus.Invalid, names.ValidateNameLocally(""));
        }
    }
}
