/*
 * Tests ScoreKeeper's points and combo timing against a TestClock that starts at 100 and only
 * moves when a test adds to it, so combo expiry needs no real waiting. The constructor sets a
 * tutorial level as CurrentGame.level before building the keeper.
 */
using Xunit;

namespace Game.Tests
{
    public class ScoreKeeperTests
    {
        private class TestClock : Clock
        {
            public float time { get; set; }
        }

        private readonly TestClock clock = new TestClock { time = 100 };
        private readonly ScoreKeeper keeper;

        public ScoreKeeperTests()
        {
            // The current level's rules are in place before the keeper is built.
            CurrentGame.level = new Level.LevelRules { tutorial = true };
            keeper = new ScoreKeeper(clock);
        }

        [Fact]
        public void LongerWordsRaiseTheComboAndScore()
        {
            Assert.Equal(300, keeper.AddPointsForWordPlayed("cat").pointsAdded);       // 1 x 300 x1
            var second = keeper.AddPointsForWordPlayed("cart");                         // 2 x 300 x2
            Assert.Equal(1200, second.pointsAdded);
            Assert.Equal(2, second.currentComboMultiplier);
            var sameLength = keeper.AddPointsForWordPlayed("card");                     // no raise
            Assert.Equal(2, sameLength.currentComboMultiplier);
            Assert.Equal(0, keeper.AddPointsForWordPlayed("at").pointsAdded);           // two letters score nothing
            Assert.Equal(300 + 1200 + 1200, keeper.score);
            // The end bonus here is 300 per unit of its argument: 3 adds 900.
            Assert.Equal(300 + 1200 + 1200 + 300 * 3, keeper.GetSinglePlayerEndScoreWithBonus(3));
        }

        [Fact]
        public void FirstComboStepLastsLongerThanTheNext()
        {
            keeper.AddPointsForWordPlayed("cat");
            // The first combo step lasts 10 seconds and the second 8.
            Assert.Equal(10f, keeper.timeLeftInCombo);
            keeper.AddPointsForWordPlayed("cart");
            Assert.Equal(8f, keeper.timeLeftInCombo);
        }

        [Fact]
        public void ExpiredComboStartsOver()
        {
            keeper.AddPointsForWordPlayed("cat");
            keeper.AddPointsForWordPlayed("cart");
            clock.time += 9;
            // Nine seconds is more than the 8 left, so the combo has lapsed to 0.
            Assert.Equal(0, keeper.comboMultiplier);
            var afterExpiry = keeper.AddPointsForWordPlayed("cat");
            Assert.Equal(1, afterExpiry.currentComboMultiplier);
            // After expiry the next word counts as a first step again: multiplier 1 and 10
            // seconds.
            Assert.Equal(10f, keeper.timeLeftInCombo);
        }
    }
}
