/*
 * Drives whole copies of the host program through its text commands ("show", "tap", "touch",
 * "wait", "key escape") to play multiplayer matches on the local server, and reads each screen
 * dump line by line. OnMultiplayerMenu brings a fresh named player to the multiplayer menu and
 * hands the open host to the caller, who disposes it. Rows, Blocks and Occupancy turn the "board
 * y=" and "opponent y=" lines into symbol grids, counts and shapes, so a board can be compared
 * with its mirror. PlayLongestWord rebuilds the board as a Grid, asks WordPaths with the shared
 * Trie for the longest word and traces it as one touch.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    // Matches played through the multiplayer menu of the host program, on the server stand-in.
    [Collection("Server")]
    public class MultiplayerTests
    {
        /// <summary>
        /// Loaded once and shared by every PlayLongestWord call; the file has to exist under
        /// HostProcess.folder's Resources.
        /// </summary>
        private static readonly Trie words = Trie.Load(File.OpenRead(Path.Combine(HostProcess.folder, "Resources", "words_en.trie.bytes")));

        /// <summary>
        /// Dropping a trailing '\r' lets lines from "\r\n" output match the literal lines passed to
        /// Assert.Contains.
        /// </summary>
        private static string[] Lines(string screen)
        {
            return screen.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
        }

        // A named player who starts the game and opens the multiplayer menu.
        private static HostProcess OnMultiplayerMenu(string name)
        {
            // A fresh data folder per player keeps the two hosts of a match from sharing saved
            // state.
            var host = new HostProcess(HostProcess.NewDataFolder(), "dev-backend-server=Local", "PlayerName=" + name, "unlocked_level_en=3");
            // The language choice and then the approval are tapped only once each is offered on
            // screen.
            host.ShowUntil(s => s.Contains("tap EnglishButton"));
            host.Run("tap EnglishButton");
            host.ShowUntil(s => s.Contains("tap ApproveButton"));
            host.Run("tap ApproveButton");
            host.ShowUntil(s => s.Contains("base view: LevelMenu"));
            // At most five back-key presses close popups over the map until the screen reports
            // "popup: -"; the bound ends the loop even if a popup stays.
            for (int i = 0; i < 5 && !host.Run("show").Contains("popup: -"); i++)
                host.Run("key escape");
            host.Run("tap MultiplayerButton");
            host.ShowUntil(s => s.Contains("text PlayRandomText: PLAY"));
            return host;
        }

        // The rows of the board ("board") or of the opponent's mirror ("opponent"), bottom first,
        // each as its symbols.
        private static string[][] Rows(string screen, string board)
        {
            // Screen lines keep their own order and are reversed so row 0 is the bottom; each row
            // is the text after ": " split on spaces, e.g. "board y=1: A . C" gives ["A", ".",
            // "C"].
            return Lines(screen).Where(l => l.StartsWith(board + " y=")).Reverse().Select(l => l.Substring(l.IndexOf(": ") + 2).Split(' ')).ToArray();
        }

        private static int Blocks(string screen, string board)
        {
            // Counts every symbol that is not ".", whatever letter or mark it is.
            return Rows(screen, board).Sum(row => row.Count(symbol => symbol != "."));
        }

        private static string Occupancy(string screen, string board)
        {
            // Only the shape survives: rows [["A","."],[".","B"]] (bottom first) give "#./.#", so
            // a mirror that draws other symbols in the same cells still compares equal.
            return string.Join("/", Rows(screen, board).Select(row => string.Concat(row.Select(symbol => symbol == "." ? "." : "#"))));
        }

        // Finds the longest word on the player's board and traces it with a finger.
        private static void PlayLongestWord(HostProcess host)
        {
            string[] screen = Lines(host.Run("show"));
            // Substring(9) skips "board x: "; each entry is the screen x of one column, used to
            // turn grid positions back into touch coordinates.
            string[] xs = screen.Single(l => l.StartsWith("board x: ")).Substring(9).Split(' ');
            // Substring(8) skips "board y=" and keeps the number before ':'; reversed like Rows so
            // ys[0] is the bottom row.
            string[] ys = screen.Where(l => l.StartsWith("board y=")).Reverse().Select(l => l.Substring(8, l.IndexOf(':') - 8)).ToArray();
            string[][] rows = Rows(string.Join("\n", screen), "board");
            var grid = new Grid(xs.Length, rows.Length);
            // Only cells whose first character is an upper-case letter go into the grid,
            // lower-cased; "." and anything else stay empty.
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < xs.Length; x++)
                    if (char.IsUpper(rows[y][x][0])) grid.Set(x, y, char.ToLower(rows[y][x][0]));
            // When no word is found the entry is null and nothing is touched; otherwise each path
            // cell becomes "x y", giving "touch x0 y0 x1 y1 ...".
            WordPaths.Entry word = new WordPaths(words, grid).getLongestEntry();
            if (word != null)
                host.Run("touch " + string.Join(" ", word.path.Select(p => xs[p.x] + " " + ys[p.y])));
        }

        [Fact]
        public void BotGameIsFoundPlayedAndLostThenRematched()
        {
            using (var host = OnMultiplayerMenu("Tess"))
            {
                host.Run("tap PlayRandomButton");
                // Waits until the second searching name is on screen, so the names captured below
                // include it.
                string[] screen = Lines(host.ShowUntil(s => s.Contains("text MatchingName2: ")));
                Assert.Contains("text MatchingText: FINDING AN OPPONENT...", screen);
                Assert.Contains("text PlayRandomText: CANCEL", screen);
                // The made-up names that the searching animation shows change as it plays.
                string names = string.Join("\n", screen.Where(l => l.StartsWith("text MatchingName")));
                // Passes only once the searching text is still up but the captured block of names
                // is gone.
                host.ShowUntil(s => s.Contains("FINDING AN OPPONENT") && !s.Contains(names));

                // No other player searches: the bot of the player's rating comes after 10 to 15 seconds.
                screen = Lines(host.ShowUntil(s => s.Contains("tap AcceptButton"), 30));
                Assert.Contains("text OpponentName: OTTO", screen);
                host.Run("tap AcceptButton");
                string start = host.ShowUntil(s => s.Contains("text Countdown: "));
                // The player's board and the bot's mirror start with the same shape.
                Assert.Equal(Occupancy(start, "board"), Occupancy(start, "opponent"));

                // The bot's words take blocks off its board and drop letters on ours, which fills
                // up within a minute (our own letters alone would take two).
                host.ShowUntil(s => Blocks(s, "opponent") < Blocks(start, "opponent"));
                // The 60 matches the minute in the comment above.
                screen = Lines(host.ShowUntil(s => s.Contains("text MPWinLoseText: "), 60));
                Assert.Contains("text MPWinLoseText: YOU LOST", screen);
                // The player's own wins come first: the loser here sees 0 - 1.
                Assert.Contains("text MPScores: 0 - 1", screen);
                Assert.Contains("text MPOpponentName: OTTO", screen);
                Assert.Contains("text MPPlayerRankName: BEGINNER", screen);
                Assert.Contains(screen, l => l.StartsWith("text MPOpponentRankName: "));
                Assert.Contains(screen, l => l.StartsWith("text Stat(Clone): OPPONENT'S SCORE / "));

                host.Run("tap RematchButton");
                // The rematch with the bot starts its countdown after one tap.
                host.ShowUntil(s => s.Contains("text Countdown: "));
            }
        }

        [Fact]
        public void TwoPlayersMatchPlayToTheEndRematchAndOneQuits()
        {
            using (var alice = OnMultiplayerMenu("Alice"))
            using (var bob = OnMultiplayerMenu("Bob"))
            {
                alice.Run("tap PlayRandomButton");
                bob.Run("tap PlayRandomButton");
                // Each side sees the other's name in capitals before accepting.
                Assert.Contains("text OpponentName: BOB", alice.ShowUntil(s => s.Contains("tap AcceptButton")));
                Assert.Contains("text OpponentName: ALICE", bob.ShowUntil(s => s.Contains("tap AcceptButton")));
                alice.Run("tap AcceptButton");
                bob.Run("tap AcceptButton");

                // One level for both; then Bob's own letters show on Alice's mirror of his board.
                string aliceStart = alice.ShowUntil(s => s.Contains("text Countdown: "));
                string bobStart = bob.ShowUntil(s => s.Contains("text Countdown: "));
                // The four bottom rows of both boards, flattened, must match symbol for symbol.
                Assert.Equal(Rows(aliceStart, "board").Take(4).SelectMany(r => r), Rows(bobStart, "board").Take(4).SelectMany(r => r));
                // Bob's board gaining a block shows his own letters have begun to fall.
                bob.ShowUntil(s => Blocks(s, "board") > Blocks(bobStart, "board"));
                for (int i = 0; ; i++)
                {
                    // Bob's board is read before and after Alice's wait, so a block that lands
                    // meanwhile gives no false match; the eleventh mismatch fails the test.
                    string before = Occupancy(bob.Run("show"), "board");
                    alice.Run("wait 1.5");
                    string mirror = Occupancy(alice.Run("show"), "opponent");
                    if (mirror == before && before == Occupancy(bob.Run("show"), "board"))
                        break;
                    Assert.True(i < 10, "Alice's mirror " + mirror + " is not Bob's board " + before);
                }

                // Alice's words fill Bob's board until it overflows.
                for (int i = 0; !bob.Run("show").Contains("text MPWinLoseText: "); i++)
                {
                    // At most 40 rounds; each round Alice plays her longest word and waits a
                    // second for its letters to reach Bob.
                    Assert.True(i < 40, "Bob's board did not fill up");
                    PlayLongestWord(alice);
                    alice.Run("wait 1");
                }
                // Alice may see her result a little after Bob, so hers is waited for while his is
                // read at once.
                string[] aliceEnd = Lines(alice.ShowUntil(s => s.Contains("text MPWinLoseText: ")));
                string[] bobEnd = Lines(bob.Run("show"));
                Assert.Contains("text MPWinLoseText: YOU WON!", aliceEnd);
                Assert.Contains("text MPScores: 1 - 0", aliceEnd);
                Assert.Contains("text MPOpponentName: BOB", aliceEnd);
                Assert.Contains("text MPWinLoseText: YOU LOST", bobEnd);
                Assert.Contains("text MPScores: 0 - 1", bobEnd);
                // Both started at the same rating: the winner gains what the loser gives, and
                // climbs a rank.
                Assert.Contains("text MPPlayerRatingChange: +16", aliceEnd);
                Assert.Contains("text MPOpponentRatingChange: -16", aliceEnd);
                Assert.Contains("text MPPlayerRatingChange: -16", bobEnd);
                Assert.Contains("text MPPlayerRankName: APPRENTICE", aliceEnd);
                Assert.Contains("text MPOpponentRankName: BEGINNER", aliceEnd);

                // A rematch needs both.
                bob.Run("tap RematchButton");
                bob.Run("wait 2");
                // Two seconds after tapping alone, Bob is still on his result screen.
                Assert.Contains("text MPWinLoseText: ", bob.Run("show"));
                alice.Run("tap RematchButton");
                alice.ShowUntil(s => s.Contains("text Countdown: "));
                bob.ShowUntil(s => s.Contains("text Countdown: "));
                // Four seconds in, the countdown is over before Bob leaves.
                alice.Run("wait 4");

                // Bob quits mid-game: Alice wins.
                bob.Dispose();
                aliceEnd = Lines(alice.ShowUntil(s => s.Contains("text MPWinLoseText: ")));
                Assert.Contains("text MPWinLoseText: YOU WON!", aliceEnd);
                // The score carries over the rematch: both of Alice's wins count.
                Assert.Contains("text MPScores: 2 - 0", aliceEnd);
                Assert.Contains("text OpponentLeftText: OPPONENT LEFT", aliceEnd);
            }
        }
    }
}
