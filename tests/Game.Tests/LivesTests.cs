using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // LifeManager and LifeReplenishment on an object of their own, as the Game scene holds them.
    public class LivesTests
    {
        private static LifeManager Start(int lives, double minutesSinceNextLifeWasDue)
        {
            EngineLoop.Start();
            PlayerPrefs.SetInt(LifeManager.livesPrefId, lives);
            PlayerPrefs.SetString(LifeReplenishment.lifeReplenishDatePrefId, DateTime.Now.AddMinutes(-minutesSinceNextLifeWasDue).ToBinary().ToString());
            var go = new GameObject("Lives");
            LifeManager lifeManager = go.AddComponent<LifeManager>();
            go.AddComponent<LifeReplenishment>();
            EngineLoop.Frames(2);
            return lifeManager;
        }

        [Fact]
        public void ALifeAtStakeIsGivenBackByAWinAndCostByALossOrAQuit()
        {
            LifeManager lifeManager = Start(3, -5);
            lifeManager.PlaceLifeAtStake();
            lifeManager.ReclaimLifeAtStake();
            lifeManager.ConsumeLifeAtStake();
            Assert.Equal(3, lifeManager.lives);
            lifeManager.PlaceLifeAtStake();
            lifeManager.ConsumeLifeAtStake();
            Assert.Equal(2, lifeManager.lives);
            // A life still at stake when the game starts again was lost by quitting.
            lifeManager.PlaceLifeAtStake();
            lifeManager.gameObject.AddComponent<LifeManager>();
            Assert.Equal(1, lifeManager.lives);
            Assert.False(lifeManager.isLifeAtStake);
        }

        [Fact]
        public void LivesRefillEveryFifteenMinutesUpToFive()
        {
            // 20 minutes after a life was due: that one and the next, and the one after in 10 minutes.
            LifeManager lifeManager = Start(1, 20);
            LifeReplenishment refill = lifeManager.GetComponent<LifeReplenishment>();
            Assert.Equal(3, lifeManager.lives);
            Assert.InRange(refill.secondsUntilNextLife.Value, 595, 600);
            Assert.InRange(refill.secondsUntilFullLives.Value, 595 + 900, 600 + 900);

            lifeManager = Start(4, 60);
            Assert.Equal(LifeManager.maxLives, lifeManager.lives);
            Assert.Null(lifeManager.GetComponent<LifeReplenishment>().secondsUntilNextLife);
        }
    }
}
