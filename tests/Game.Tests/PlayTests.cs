using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace Game.Tests
{
    // A single-player level as a player plays it in the host program, with the server stand-in up.
    // Level 12 ("Animals") starts with FROG, DUCK and GOAT in its three bottom rows and takes only
    // animals; its goal is 1800 points.
    [Collection("Server")]
    public class PlayTests
    {
        private const string Top = "-5.03", Middle = "-6.81", Bottom = "-8.59";

        private static string[] Lines(string screen)
        {
            return screen.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
        }

        private static string Row(string screen, string y)
        {
            return Lines(screen).Single(l => l.StartsWith("board y=" + y + ": ")).Substring(("board y=" + y + ": ").Length);
        }

        // A player who has chosen English and approved the privacy policy, on the level map.
        private static HostProcess OnTheMap(int unlockedLevel, params string[] prefs)
        {
            var host = new HostProcess(HostProcess.NewDataFolder(), new[] { "dev-backend-server=Local", "Language=en", "ApprovedPrivacyPolicy=1",
                Level.unlockedLevelPrefKeyPrefix + "en=" + unlockedLevel }.Concat(prefs).ToArray());
            ToTheMap(host);
            return host;
        }

        // Popups that come over the map (the daily task, achievements) close with the back key.
        private static string ToTheMap(HostProcess host)
        {
            string screen = host.ShowUntil(s => s.Contains("base view: LevelMenu"));
            for (int i = 0; i < 5 && !screen.Contains("popup: -"); i++)
            {
                host.Run("key escape");
                host.Run("wait 0.3");
                screen = host.Run("show");
            }
            return screen;
        }

        // Plays level NUMBER from the map, past its start popups.
        private static string Play(HostProcess host, int number)
        {
            host.Run("tap Level " + number);
            host.ShowUntil(s => s.Contains("tap PlayButton"));
            host.Run("tap PlayButton");
            string screen = host.ShowUntil(s => s.Contains("tap GamePopupOkButton"));
            while (screen.Contains("tap GamePopupOkButton"))
            {
                host.Run("tap GamePopupOkButton");
                host.Run("wait 0.3");
                screen = host.Run("show");
            }
            return screen;
        }

        [Fact]
        public void WordsOverAdjacentLettersAreAcceptedAndScored()
        {
            using (HostProcess host = OnTheMap(11))
            {
                Play(host, 12);
                host.Run("touch -5.34 -5.03 -3.56 -5.03 -1.78 -5.03 0 -5.03");
                string screen = host.Run("show");
                Assert.Contains("text ScorePopup: FROG / +600", Lines(screen));
                Assert.Contains("wordAccepted4", screen);
                Assert.StartsWith("D U C K", Row(screen, Middle));
                // DOG goes down a diagonal.
                host.Run("touch -5.34 -6.81 -3.56 -8.59 -5.34 -8.59");
                Assert.Contains("text ScorePopup: DOG / +300", Lines(host.Run("show")));
                host.ShowUntil(s => s.Contains("text Score: 900"));
            }
        }

        [Fact]
        public void RefusedWordsLeaveTheirLettersOnTheBoard()
        {
            using (HostProcess host = OnTheMap(11))
            {
                string before = Play(host, 12);
                // OAT is a word, but not an animal; from F the finger jumps to G, which is not next
                // to it, so only F is taken: one letter.
                host.Run("touch -3.56 -8.59 -1.78 -8.59 0 -8.59");
                host.Run("touch -5.34 -5.03 0 -5.03");
                string screen = host.Run("show");
                Assert.Equal(2, Lines(screen).Single(l => l.StartsWith("sounds:")).Split(' ').Count(s => s == "wordRejected"));
                Assert.DoesNotContain("wordAccepted", screen);
                Assert.Contains("text Score: 0", Lines(screen));
                foreach (string y in new[] { Top, Middle, Bottom })
                    Assert.Equal(Row(before, y), Row(screen, y));
            }
        }

        [Fact]
        public void AWonLevelUnlocksTheNextAndKeepsItsBestScoreOnTheServer()
        {
            string name = "Won" + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (HostProcess host = OnTheMap(11))
            {
                Play(host, 12);
                host.Run("touch -5.34 -5.03 -3.56 -5.03 -1.78 -5.03 0 -5.03");
                host.Run("touch -5.34 -6.81 -3.56 -6.81 -1.78 -6.81 0 -6.81");
                host.Run("touch -5.34 -8.59 -3.56 -8.59 -1.78 -8.59 0 -8.59");
                // A player with no name is asked for one first.
                host.ShowUntil(s => s.Contains("tap NameOkButton"));
                host.Run("tap NameText");
                host.Run("type " + name);
                host.ShowUntil(s => s.Contains("text NameStatus: NAME SAVED"));
                host.Run("tap NameOkButton");
                string[] screen = Lines(host.ShowUntil(s => s.Contains("text ResultText: 1800 POINTS")));
                Assert.Contains("text WinLoseText: WELL DONE!", screen);
                Assert.Contains("tap NextButton", screen);
                Assert.Contains("tap PlayAgainButton", screen);

                host.Run("tap NextButton");
                screen = Lines(ToTheMap(host));
                Assert.Contains("tap Level 13", screen);
                Assert.DoesNotContain("tap Level 14", screen);
                host.Run("tap Level 12");
                screen = Lines(host.ShowUntil(s => s.Contains("text YourScore:") && s.Contains("text WorldScore1:")));
                Assert.Contains("text YourScore: YOUR BEST   1800", screen);
                Assert.Contains(screen, l => l.StartsWith("text WorldScore") && l.EndsWith(" " + name.ToUpperInvariant() + " 1800"));
            }
        }

        [Fact]
        public void ALostOrLeftLevelCostsALifeAndWithNoneLeftNoLevelStarts()
        {
            using (HostProcess host = OnTheMap(0, "NameHasBeenSetExplicitly=1", "Lives=2"))
            {
                string screen = Play(host, 1);
                Assert.DoesNotContain("hearts:", screen);
                // Every letter is dragged onto the first column until it is full.
                for (int i = 0; i < 100 && !screen.Contains("text WinLoseText:"); i++)
                {
                    host.Run("drag NextBlock -5.15 5.5");
                    host.Run("wait 0.5");
                    screen = host.Run("show");
                }
                // The hearts are drawn a moment after the popup comes: one left, the next refilling.
                host.Run("wait 0.5");
                string[] lines = Lines(host.Run("show"));
                Assert.Contains("text WinLoseText: YOU LOST", lines);
                Assert.Contains("text ResultText: THE BOARD IS FULL", lines);
                Assert.StartsWith("hearts: 1.00 0.0", lines.Single(l => l.StartsWith("hearts:")));
                Assert.EndsWith(" 0.00 0.00 0.00", lines.Single(l => l.StartsWith("hearts:")));

                // The retried level is left for the map: that costs the last life.
                host.Run("tap RetryButton");
                host.ShowUntil(s => !s.Contains("text WinLoseText:"));
                host.Run("tap LevelMapButton");
                ToTheMap(host);
                host.Run("tap Level 1");
                host.ShowUntil(s => s.Contains("tap PlayButton"));
                host.Run("tap PlayButton");
                lines = Lines(host.ShowUntil(s => s.Contains("popup: NoLivesPopup")));
                Assert.Contains(lines, l => l.StartsWith("text NextLifeTimer: 00:1"));
                host.Run("tap NoLivesCloseButton");
                host.ShowUntil(s => s.Contains("base view: LevelMenu") && s.Contains("popup: -"));
            }
        }

        [Fact]
        public void GemsChangeTheLettersTheyAreDraggedOnto()
        {
            using (HostProcess host = OnTheMap(11))
            {
                string screen = Play(host, 12);
                Assert.Contains("text YellowGemCount: 2", Lines(screen));
                // The row bomb takes the bottom row away: DUCK and FROG fall a row.
                host.Run("drag YellowGem -5.34 -8.59");
                screen = host.Run("show");
                Assert.StartsWith("D U C K", Row(screen, Bottom));
                Assert.StartsWith("F R O G", Row(screen, Middle));
                Assert.Contains("text YellowGemCount: 1", Lines(screen));
                // The vowel gem makes a vowel of D.
                host.Run("drag PinkGem -5.34 -8.59");
                screen = host.Run("show");
                Assert.Contains(Row(screen, Bottom)[0], "AEIOU");
                Assert.Contains("text PinkGemCount: 1", Lines(screen));
                Assert.Contains("gemUse", screen);
            }
        }

        [Fact]
        public void TheLevelPopupShowsTheBestScoresOfTheWorld()
        {
            // Three other players' scores for level 1 on the server, as their devices send them.
            string levels = Directory.GetFiles(Path.Combine(HostProcess.folder, "Resources"), "levels_en.*").Single();
            string level1 = File.ReadLines(levels).First(l => !l.Contains("tutseq:")).TrimEnd('\r');
            string suffix = Guid.NewGuid().ToString("N").Substring(0, 6);
            using (var http = new HttpClient { BaseAddress = new Uri("http://localhost:8080/") })
            {
                for (int i = 1; i <= 3; i++)
                {
                    string did = suffix + i;
                    foreach (string request in new[] { "createplayer?platform=android", "setname?name=Top" + i + suffix,
                        "addscore?verid=develen&level=" + Md5.Encode(level1) + "&score=" + (1000000 - i * 100000) })
                        Assert.Equal("OK", http.GetStringAsync(request + "&did=" + did).Result);
                }
            }
            using (HostProcess host = OnTheMap(1))
            {
                host.Run("tap Level 1");
                string[] screen = Lines(host.ShowUntil(s => s.Contains("text WorldScore3:")));
                Assert.Contains("text LevelTitle: 1   FIRST STEPS", screen);
                Assert.Contains("text YourScore: YOUR BEST   -", screen);
                for (int i = 1; i <= 3; i++)
                    Assert.Contains("text WorldScore" + i + ": WORLD #" + i + " TOP" + i + suffix.ToUpperInvariant() + " " + (1000000 - i * 100000), screen);
                host.Run("tap LevelPopupCloseButton");
                screen = Lines(host.ShowUntil(s => !s.Contains("tap PlayButton")));
                Assert.Contains("tap Level 2", screen);
            }
        }
    }
}
