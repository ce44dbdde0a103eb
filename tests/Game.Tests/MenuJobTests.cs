/*
 * Drives the level menu's jobs through the host program the way a player would, then checks both
 * the screen and what ended up on disk or on the server. Start launches with English and privacy
 * already answered and returns once the level menu shows. Tests seed files under the data folder's
 * persistent directory before starting (Persistent) and read saved gem counts back from
 * PlayerPrefs.json (Gems). Server-side results come from the fixture's JSON state, polled by
 * WaitForServer. Tests that start a second host on the same data folder check what the first run
 * kept, such as a taken daily gem, an opt-out or one installation record.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
    // The Game scene's other jobs as a player does them: the host program with the server stand-in
    // up, English chosen and the privacy policy approved.
    [Collection("Server")]
    public class MenuJobTests
    {
        // A daily gem date long past (DateTime.ToBinary of 2020-01-01).
        private const string dailyGemDue = "DailyDiamondDate=637134336000000000";

        /// <summary>
        /// State() returns a JSON snapshot with "players", "events" and "received" requests, which
        /// the tests query.
        /// </summary>
        private readonly ServerFixture server;

        public MenuJobTests(ServerFixture server)
        {
            this.server = server;
        }

        private static HostProcess Start(string data, params string[] prefs)
        {
            // A test's extra prefs are appended after the three fixed ones that answer the
            // language and privacy questions.
            var host = new HostProcess(data, new[] { "dev-backend-server=Local", "Language=en", "ApprovedPrivacyPolicy=1" }.Concat(prefs).ToArray());
            // Waiting for the level menu means every test starts from the same view.
            host.ShowUntil(s => s.Contains("base view: LevelMenu"));
            return host;
        }

        private static string[] Lines(string screen)
        {
            return screen.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
        }

        /// <summary>
        /// Returns the rest of the first line that begins with start. For example, "gem DailyGem:
        /// Blue" with start "gem DailyGem: " gives "Blue". First throws when no line matches, which
        /// fails the test.
        /// </summary>
        private static string Value(string screen, string start)
        {
            return Lines(screen).First(l => l.StartsWith(start)).Substring(start.Length);
        }

        private static int Gems(string data, string type)
        {
            JsonNode prefs = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "persistent", "PlayerPrefs.json")));
            // The key is lower-cased, so "Yellow" reads "GemCount_yellow". The int cast throws if
            // the count was never saved.
            return (int)prefs["ints"]["GemCount_" + type.ToLowerInvariant()];
        }

        private static string NewId()
        {
            // "t" plus 32 hex digits keeps each test's player records apart on the shared server.
            // Substring(1, 8) elsewhere takes hex digits after the "t".
            return "t" + Guid.NewGuid().ToString("N");
        }

        private static string Persistent(string data, string file, string text)
        {
            // Creating the directory lets files be seeded before the host has ever run. Returning
            // data allows the chained call used for PlayerStats.json.
            Directory.CreateDirectory(Path.Combine(data, "persistent"));
            File.WriteAllText(Path.Combine(data, "persistent", file), text);
            return data;
        }

        private void WaitForServer(Func<JsonNode, bool> condition)
        {
            // Checks up to 100 times, 200 ms apart, so the server gets roughly 20 seconds before
            // the test fails.
            for (int i = 0; !condition(server.State()); i++)
            {
                Assert.True(i < 100, "the server did not get it");
                System.Threading.Thread.Sleep(200);
            }
        }

        // Level 2 (fruit drop): its two fruits sit over two rows of letters, so two row bombs on
        // the bottom row bring them down and win it.
        private static void WinFruitLevel(HostProcess host, params string[] firstMoves)
        {
            host.Run("tap Level 2");
            host.ShowUntil(s => s.Contains("tap PlayButton"));
            host.Run("tap PlayButton");
            // Waits for the first popup before closing any, so the loop below does not see an
            // empty screen too early.
            host.ShowUntil(s => s.Contains("tap GamePopupOkButton"));
            // The level's popups (a new fruit's comes first) are closed one by one.
            while (host.Run("show").Contains("tap GamePopupOkButton"))
            {
                host.Run("tap GamePopupOkButton");
                // The one-second wait gives the next popup time to appear before the screen is
                // checked again.
                host.Run("wait 1");
            }
            // A test's own moves run first, and the two yellow row bombs always come last to
            // finish the level.
            foreach (string move in firstMoves.Concat(new[] { "drag YellowGem 0 -8.59", "drag YellowGem 0 -8.59" }))
            {
                host.Run(move);
                // Waiting 1.5 s after each drag lets the board settle before the next move.
                host.Run("wait 1.5");
            }
            // The win can end on the name prompt, which NameIsCheckedHereAndOnTheServer handles
            // before the "WELL DONE" screen.
            host.ShowUntil(s => s.Contains("WELL DONE") || s.Contains("tap NameOkButton"));
        }

        [Fact]
        public void ShopListsPackagesRefusesUnpaidPurchaseAndGivesDueDailyGem()
        {
            string data = HostProcess.NewDataFolder();
            // With level 0 unlocked and the daily gem date long past, the daily gem popup opens on
            // start.
            using (var host = Start(data, "unlocked_level_en=0", dailyGemDue))
            {
                host.ShowUntil(s => s.Contains("popup: DailyGemPopup"));
                // Escape closes the daily gem popup without taking the gem, so it is still offered
                // in the shop.
                host.Run("key escape");
                host.Run("tap ShopButton");
                string[] screen = Lines(host.ShowUntil(s => s.Contains("popup: ShopMenu")));
                string[] prices = screen.Where(l => l.StartsWith("text Buy ")).ToArray();
                // All six packages must show a price, formatted in euros with a decimal comma.
                Assert.Equal(6, prices.Length);
                Assert.All(prices, l => Assert.DoesNotContain("price: -", l));
                Assert.Contains("text Buy iap_gems_10r price: 0,99 €", screen);
                // No package may show a tap line for iap_30r40j50v60c.
                Assert.DoesNotContain("tap Buy iap_30r40j50v60c", screen);

                host.Run("tap Buy iap_gems_10r");
                host.Run("wait 1");
                // An unpaid purchase logs a failure and gives nothing, so the yellow count stays
                // at 2.
                Assert.Contains("[IAP] Item Purchase FAILED. Product: 'iap_gems_10r'", host.DebugLog());
                Assert.Equal(2, Gems(data, "Yellow"));

                // The gem is read from the shop screen captured before the tap.
                string gem = Value(string.Join("\n", screen), "gem DailyOfferGem: ");
                host.Run("tap DailyGemButton");
                string shop = host.Run("show");
                // The next daily gem is a full day away; either reading is accepted because of how
                // the seconds round.
                Assert.Matches("text DailyGemTimer: (23:59|24:00)", shop);
                Assert.DoesNotContain("tap DailyGemButton", shop);
                // The gem named in the shop is the one whose count reaches 3.
                Assert.Equal(3, Gems(data, gem));
            }
        }

        [Fact]
        public void DailyGemPopupGivesTheDueGemAndSetsTheNextDate()
        {
            string data = HostProcess.NewDataFolder();
            using (var host = Start(data, "unlocked_level_en=0", dailyGemDue))
            {
                // The popup names the gem it gives, and that gem's count must reach 3.
                string gem = Value(host.ShowUntil(s => s.Contains("popup: DailyGemPopup")), "gem DailyGem: ");
                host.Run("tap TakeGemButton");
                host.ShowUntil(s => s.Contains("popup: -"));
                Assert.Equal(3, Gems(data, gem));
            }
            // Starting without dailyGemDue keeps the date set by taking the gem, so no popup
            // appears and the shop shows a full-day timer.
            using (var host = Start(data))
            {
                host.Run("wait 1");
                Assert.Contains("popup: -", host.Run("show"));
                host.Run("tap ShopButton");
                Assert.Matches("text DailyGemTimer: (23:59|24:00)", host.ShowUntil(s => s.Contains("popup: ShopMenu")));
            }
        }

        [Fact]
        public void DailyTaskRewardIsTakenOnceAndAnExpiredTaskIsReplaced()
        {
            string data = HostProcess.NewDataFolder();
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The task expires in an hour, and the seeded daily stats already hold 20 solved
            // words, so it is complete on arrival.
            Persistent(data, "CurrentDailyTask.json", "{\"expiration\":" + (now + 3600) + ",\"achievementId\":\"wordsSolved\",\"rewardId\":1}");
            Persistent(data, "PlayerStats.json", "{\"eternalStats\":{\"metrics\":[]},\"dailyStats\":{\"metrics\":[{\"name\":\"wordsSolved\",\"value\":20}]}}");
            using (var host = Start(data, "unlocked_level_en=3"))
            {
                string[] screen = Lines(host.ShowUntil(s => s.Contains("popup: DailyTaskPopup")));
                Assert.Contains("text TaskText: MAKE 20 WORDS", screen);
                Assert.Contains("text TaskProgress: 20 / 20", screen);
                // Time left reads 00:5x:xx, or exactly 01:00:00 if the popup shows within the same
                // second.
                Assert.Contains(screen, l => l.StartsWith("text TaskTimeLeft: 00:5") || l == "text TaskTimeLeft: 01:00:00");
                Assert.Contains("gem TaskGem: Blue", screen);
                host.Run("tap TakeRewardButton");
                host.ShowUntil(s => s.Contains("popup: -"));
                Assert.Equal(3, Gems(data, "Blue"));
            }
            // The day has passed: the taken task gives way to a new one.
            Persistent(data, "CurrentDailyTask.json", "{\"expiration\":" + (now - 10) + ",\"achievementId\":\"wordsSolved\",\"rewardId\":1}");
            // The expired task is replaced by a new one at zero progress with a fresh day's timer.
            // The new task has no reward button, and Blue stays at 3.
            using (var host = Start(data, "unlocked_level_en=3"))
            {
                string[] screen = Lines(host.ShowUntil(s => s.Contains("popup: DailyTaskPopup")));
                Assert.DoesNotContain("text TaskText: MAKE 20 WORDS", screen);
                Assert.Matches("^0 / [0-9]+$", Value(string.Join("\n", screen), "text TaskProgress: "));
                Assert.Contains(screen, l => l.StartsWith("text TaskTimeLeft: 23:59") || l.StartsWith("text TaskTimeLeft: 24:00"));
                Assert.DoesNotContain("tap TakeRewardButton", screen);
                host.Run("tap TaskCloseButton");
                Assert.Equal(3, Gems(data, "Blue"));
            }
        }

        [Fact]
        public void AchievementRewardsAreOfferedAtStartInTheMenuAndAfterAGame()
        {
            string data = HostProcess.NewDataFolder();
            // Level 10 being unlocked completes the "reach level 10" achievement, whose popup
            // opens at start.
            using (var host = Start(data, "unlocked_level_en=10", "PlayerName=Ann", "NameHasBeenSetExplicitly=1"))
            {
                Assert.Contains("text AchievementText: ACHIEVEMENT UNLOCKED! / REACH LEVEL 10", host.ShowUntil(s => s.Contains("popup: AchievementPopup")));
                // The achievement popup comes first and the daily task popup second, and each is
                // closed with escape.
                host.Run("key escape");
                host.ShowUntil(s => s.Contains("popup: DailyTaskPopup"));
                host.Run("key escape");
                host.Run("tap AchievementsButton");
                string[] screen = Lines(host.ShowUntil(s => s.Contains("tap AchievementRewardButton")));
                // Eight achievements are listed, and the one that can be collected shows COLLECT.
                Assert.Equal(8, screen.Count(l => l.StartsWith("text AchievementDescription: ")));
                Assert.Contains("text AchievementProgress: COLLECT", screen);
                host.Run("tap AchievementRewardButton");
                screen = Lines(host.Run("show"));
                // After collecting, that row moves to the next goal, REACH LEVEL 30, at 10/30, and
                // Pink reaches 3.
                Assert.Contains("text AchievementDescription: REACH LEVEL 30", screen);
                Assert.Contains("text AchievementProgress: 10/30", screen);
                Assert.Equal(3, Gems(data, "Pink"));
                // A second tap gives nothing.
                host.Run("tap AchievementRewardButton");
                Assert.Equal(3, Gems(data, "Pink"));
                host.Run("tap AchievementsCloseButton");

                // Three gems used in a level.
                WinFruitLevel(host, "drag PinkGem 0 -8.59");
                host.Run("tap NextButton");
                Assert.Contains("text AchievementText: ACHIEVEMENT UNLOCKED! / USE 3 GEMS", host.ShowUntil(s => s.Contains("popup: AchievementPopup")));
                host.Run("tap AchievementOkButton");
                host.ShowUntil(s => s.Contains("popup: -"));
                // Pressing OK on the popup only closes it, so Pink stays at 3.
                Assert.Equal(3, Gems(data, "Pink"));
                host.Run("tap AchievementsButton");
                // The gem achievement's next tier starts counting from the three gems already
                // used.
                Assert.Contains("text AchievementProgress: 3/10", host.ShowUntil(s => s.Contains("popup: AchievementMenu")));
            }
        }

        [Fact]
        public void NameIsCheckedHereAndOnTheServer()
        {
            // Both names are built from fresh ids so they are unique on the server. Each takes 8
            // hex digits after the "t", giving 12 or 13 characters in all.
            string id = NewId(), other = NewId(), taken = "Taken" + other.Substring(1, 8), mine = "Mine" + id.Substring(1, 8);
            using (var http = new HttpClient())
            {
                // Another player is created directly over HTTP and given the name that the game
                // will then find taken.
                foreach (string call in new[] { "createplayer?did=" + other + "&platform=android", "setname?did=" + other + "&name=" + taken })
                    http.PostAsync("http://localhost:8080/" + call, new StringContent("")).Result.EnsureSuccessStatusCode();
            }
            using (var host = Start(HostProcess.NewDataFolder(), "unlocked_level_en=1", "DevId=" + id))
            {
                WinFruitLevel(host);
                // Names are tried in order: 19 characters is too long, then the taken name, then
                // one with ';' that cannot be saved, and last a free name that is saved.
                foreach (var (name, status) in new[] { ("NineteenCharacters1", "THE NAME IS TOO LONG"), (taken, "THAT NAME IS TAKEN"), ("a;b", "COULD NOT SAVE THE NAME"), (mine, "NAME SAVED") })
                {
                    host.Run("tap NameText");
                    host.Run("type " + name);
                    host.ShowUntil(s => s.Contains("text NameStatus: " + status));
                }
                // The saved name must also be on the server's record for this device id.
                WaitForServer(state => (string)state["players"][id]["name"] == mine);
                host.Run("tap NameOkButton");
                host.ShowUntil(s => s.Contains("WELL DONE"));
            }
        }

        [Fact]
        public void PlayerStatsAreSavedOnTheDeviceAndRestoredFromTheServer()
        {
            string id = NewId();
            // The seeded stats hold 42 solved words for the device to upload.
            string data = Persistent(HostProcess.NewDataFolder(), "PlayerStats.json", "{\"eternalStats\":{\"metrics\":[{\"name\":\"wordsSolved\",\"value\":42}]},\"dailyStats\":{\"metrics\":[]}}");
            using (var host = Start(data, "unlocked_level_en=0", "DevId=" + id))
            {
                // The null-conditional operators keep polling while the player or its stats are
                // not yet on the server.
                WaitForServer(state => (long?)state["players"][id]?["stats"]?["wordsSolved"] == 42);
            }
            // The game installed again on the same device.
            string again = HostProcess.NewDataFolder();
            // A new data folder with the same device id must get the stats back from the server.
            // They are shown as 42/100 and written to PlayerStats.json.
            using (var host = Start(again, "unlocked_level_en=0", "DevId=" + id))
            {
                host.Run("tap AchievementsButton");
                host.ShowUntil(s => s.Contains("text AchievementProgress: 42/100"));
                Assert.Contains("{\"name\":\"wordsSolved\",\"value\":42}", File.ReadAllText(Path.Combine(again, "persistent", "PlayerStats.json")));
            }
        }

        [Fact]
        public void AnalyticsEventsReachTheServicesUntilThePlayerOptsOut()
        {
            string id = NewId(), data = HostProcess.NewDataFolder();
            using (var host = Start(data, "unlocked_level_en=0", "DevId=" + id))
            {
                // ShowUntil serves only as a wait here: it returns once the debug log holds both
                // services' startup events.
                host.ShowUntil(s => host.DebugLog().Contains("[Flurry] LogEventWithParameters startup") && host.DebugLog().Contains("[Unity Analytics] startup"));
                host.Run("tap SettingsButton");
                host.Run("tap AnalyticsOptOutButton");
                Assert.Contains("text AnalyticsOptOutText: OPT OUT?", host.ShowUntil(s => s.Contains("popup: AnalyticsOptOutPopup")));
                host.Run("tap OptOutYesButton");
                host.ShowUntil(s => s.Contains("popup: AnalyticsOptOutDonePopup"));
                // The startup event reaches the server's event list under this device id.
                WaitForServer(state => state["events"].AsArray().Any(e => (string)e["dev"] == id && (string)e["ev"] == "startup"));
                JsonNode state = server.State();
                // Opting out sends a request to both the analytics opt-out and the Flurry
                // objection endpoints.
                Assert.Contains(state["received"]["analytics_opt_out"].AsArray(), e => (string)e["did"] == id);
                Assert.Contains(state["received"]["flurry_objection"].AsArray(), e => (string)e["did"] == id);
                host.Run("tap OptOutDoneButton");
            }
            using (var host = Start(data))
            {
                // After a restart the opt-out is kept: events are logged as disabled and no Flurry
                // line appears.
                host.ShowUntil(s => host.DebugLog().Contains("(Analytics disabled) Analytics event: startup"));
                Assert.DoesNotContain("[Flurry]", host.DebugLog());
            }
        }

        [Fact]
        public void BackKeyClosesThePopupThenTheSideViewThenAsksToQuit()
        {
            using (var host = Start(HostProcess.NewDataFolder(), "unlocked_level_en=3"))
            {
                host.ShowUntil(s => s.Contains("popup: DailyTaskPopup"));
                // The first escape closes the daily task popup before the multiplayer side view
                // opens.
                host.Run("key escape");
                host.Run("tap MultiplayerButton");
                host.ShowUntil(s => s.Contains("side view: MultiplayerMenu") && s.Contains("popup: -"));
                host.Run("key escape");
                host.ShowUntil(s => s.Contains("side view: -"));
                // With no popup or side view left, escape opens the quit question.
                host.Run("key escape");
                Assert.Contains("text CloseGameText: QUIT?", host.ShowUntil(s => s.Contains("popup: CloseGamePopup")));
                host.Run("key escape");
                // Escape does not close the quit popup.
                Assert.Contains("popup: CloseGamePopup", host.Run("show"));
                host.Run("tap QuitNoButton");
                host.ShowUntil(s => s.Contains("popup: -"));
                host.Run("key escape");
                host.Run("tap QuitYesButton");
                // Answering yes makes the host reply "> quit" and exit.
                Assert.Equal("> quit", host.lastAnswer);
                Assert.True(host.Exits());
            }
        }

        [Fact]
        public void ShareHandsTheInviteTextAndLinkToAndroid()
        {
            string id = NewId();
            using (var host = Start(HostProcess.NewDataFolder(), "unlocked_level_en=0", "DevId=" + id))
            {
                host.Run("tap MultiplayerButton");
                host.ShowUntil(s => s.Contains("tap FriendsButton"));
                host.Run("tap FriendsButton");
                host.Run("tap ShareButton");
                string[] screen = Lines(host.Run("show"));
                Assert.Contains("android: android.content.Intent.setAction(android.intent.action.SEND)", screen);
                // The shared text carries an invite link whose "from" value is this device's id.
                Assert.Contains("android: android.content.Intent.putExtra(android.intent.extra.TEXT, Play this word game with me! http://localhost:8080/invite/playstore?from=" + id + ")", screen);
                // Starting the activity must be the last Android call, after the intent is set up.
                Assert.Equal("android: com.unity3d.player.UnityPlayer.currentActivity.startActivity((object))", screen.Last(l => l.StartsWith("android: ")));
            }
        }

        [Fact]
        public void AdvertiserIdIsShownAndCopied()
        {
            string data = HostProcess.NewDataFolder();
            using (var host = Start(data, "unlocked_level_en=0"))
            {
                // The host writes the advertising id into the data folder, and the settings popup
                // shows it upper-cased.
                string id = File.ReadAllText(Path.Combine(data, "advertising-id")).Trim().ToUpperInvariant();
                host.Run("tap SettingsButton");
                Assert.Contains("text AdvertiserID: " + id, host.ShowUntil(s => s.Contains("popup: SettingsPopup")));
                host.Run("tap AdvertiserID");
                string[] screen = Lines(host.Run("show"));
                Assert.Contains("text CopiedNotification: COPIED", screen);
                Assert.Contains("clipboard: " + id, screen);
                host.Run("wait 2.5");
                // The copied notice is gone after 2.5 s.
                Assert.DoesNotContain("CopiedNotification", host.Run("show"));
            }
        }

        [Fact]
        public void InstallationIsRegisteredOncePerDevice()
        {
            string data = HostProcess.NewDataFolder();
            Func<JsonNode, int> registrations = state =>
            {
                // The id file is read when the lambda runs, after the host has started and written
                // it.
                string ifa = File.ReadAllText(Path.Combine(data, "advertising-id")).Trim();
                // A missing "received" list counts as zero registrations.
                return state["received"]?["register_installation"]?.AsArray().Count(e => (string)e["ifa"] == ifa) ?? 0;
            };
            using (var host = Start(data, "unlocked_level_en=0"))
            {
                WaitForServer(state => registrations(state) == 1);
            }
            using (var host = Start(data))
            {
                // Waiting three seconds gives any second registration time to arrive, but the
                // count must still be 1.
                host.Run("wait 3");
            }
            Assert.Equal(1, registrations(server.State()));
        }
    }
}
