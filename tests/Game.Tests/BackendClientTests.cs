using System;
using System.Linq;
using Ralbevel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Players, names and scores on the server stand-in through Backend, PlayerNameService,
    // PlayerScoreStorage and HighscoreService, each player on its own data folder (device).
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
        public void PlayersAreCreatedNamedAndRankedByTheirScores()
        {
            string suffix = Guid.NewGuid().ToString("N").Substring(0, 6);

            NewDevice();
            Assert.True(Finish(Backend.instance.CreatePlayer()).alreadyExisted);
            Assert.Equal(Backend.NameStatus.OK, Finish(Player.nameService.SetName("Ann" + suffix)));
            Assert.True(PlayerScoreStorage.instance.RecordNewScoreIfBetter(0, 500));
            EngineLoop.Frames(30);
            Assert.Equal("Ann" + suffix, Finish(Backend.instance.RequestStatus()).name);

            NewDevice();
            Assert.Equal(Backend.NameStatus.InUse, Finish(Player.nameService.SetName("ann" + suffix)));
            Assert.Equal(Backend.NameStatus.TooLong, Finish(Backend.instance.SetName("Bob" + suffix + "-much-too-long", new Deadline(5))));
            Assert.Equal(Backend.NameStatus.OK, Finish(Player.nameService.SetName("Bob" + suffix)));
            Assert.True(PlayerScoreStorage.instance.RecordNewScoreIfBetter(0, 900));
            Assert.False(PlayerScoreStorage.instance.RecordNewScoreIfBetter(0, 700));
            EngineLoop.Frames(30);

            HighscoreService.instance.ClearCaches();
            var top = Finish(HighscoreService.instance.GetHighScoresForLevel(0, false, new Deadline(5)));
            var ours = top.Where(e => e.username.EndsWith(suffix)).ToArray();
            Assert.Equal(new[] { "Bob" + suffix, "Ann" + suffix }, ours.Select(e => e.username));
            Assert.Equal(new[] { 900, 500 }, ours.Select(e => e.score));
            Assert.True(ours[0].isPlayer);
            Assert.True(ours[0].scoreRank < ours[1].scoreRank);
        }
    }
}
