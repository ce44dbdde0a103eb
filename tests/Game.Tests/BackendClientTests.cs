using System.Linq;
using Ralbevel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A player and its scores on the server stand-in through Backend, PlayerScoreStorage and
    // HighscoreService, on a data folder of its own (a device).
    [Collection("Server")]
    public class BackendClientTests
    {
        private static T Finish<T>(CoroutineTask<T> task)
        {
            EngineLoop.Until(() => task.hasCompleted);
            return task.GetValueAssumingReady();
        }

        private static void NewDevice()
        {
            EngineLoop.Start();
            PlayerPrefs.SetString(Constants.PrefKeys.devBackend, "Local");
            Player.SetLanguageCodeFromLoadingPhase("en");
            Level.Init(new[] { "n:One;sg:500", "n:Two;sg:900" }
                .Select(line => LevelLoader.ParseLevel(line + ";d:" + new string('.', 112))).ToArray());
            Assert.False(Finish(Backend.instance.CreatePlayer()).alreadyExisted);
            PlayerScoreStorage.instance.InitAfterLevelsHaveBeenLoadedAndPlayerCreated();
        }

        [Fact]
        public void ADeviceKeepsItsPlayerAndOnlyABetterScoreIsRecorded()
        {
            NewDevice();
            Assert.True(Finish(Backend.instance.CreatePlayer()).alreadyExisted);
            Assert.True(PlayerScoreStorage.instance.RecordNewScoreIfBetter(0, 900));
            Assert.False(PlayerScoreStorage.instance.RecordNewScoreIfBetter(0, 700));
            // The upload runs in real time: ask again until the player's entry is there.
            HighscoreService.ScoreEntry[] top = null;
            EngineLoop.Until(() =>
            {
                HighscoreService.instance.ClearCaches();
                top = Finish(HighscoreService.instance.GetHighScoresForLevel(0, false, new Deadline(5)));
                return top.Any(e => e.isPlayer);
            });
            Assert.Equal(900, top.Single(e => e.isPlayer).score);
        }
    }
}
