/*
 * Drives the game's host program through a first start and checks the screen text it prints: the
 * language choice, then privacy approval, then the game view showing the first tutorial level's
 * bottom row. Each step polls ShowUntil with a predicate until a wanted line appears. It then runs
 * Lines to cut the snapshot into lines that are matched one by one. A second host started on the
 * same data folder must reach the game view without either question, so the answers are kept in
 * that folder between runs.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    // The game as a player starts it: the host program with the server stand-in up.
    [Collection("Server")]
    public class HostTests
    {
        /// <summary>
        /// Trimming '\r' after splitting on '\n' lets exact line matches work whether the host ends
        /// lines with LF or CRLF.
        /// </summary>
        private static string[] Lines(string screen)
        {
            return screen.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
        }

        [Fact]
        public void FirstStartAsksLanguageAndPrivacyThenPlaysTheFirstTutorialLevel()
        {
            string data = HostProcess.NewDataFolder();
            using (var host = new HostProcess(data, "dev-backend-server=Local"))
            {
                string[] screen = Lines(host.ShowUntil(s => s.Contains("tap EnglishButton")));
                // Only these four tap lines may be on the language screen, and they must come in
                // this order.
                Assert.Equal(new[] { "tap EnglishButton", "tap FinnishButton", "tap SpanishButton", "tap PortugueseButton" }, screen.Where(l => l.StartsWith("tap ")));
                Assert.Contains("text Finnish: Suomi", screen);
                host.Run("tap EnglishButton");

                screen = Lines(host.ShowUntil(s => s.Contains("tap ApproveButton")));
                // Once a language is chosen, the language buttons must be gone from the privacy
                // screen.
                Assert.DoesNotContain("tap EnglishButton", screen);
                host.Run("tap ApproveButton");

                screen = Lines(host.ShowUntil(s => s.Contains("base view: GameView")));
                Assert.Contains("popup: -", screen);
                // No level buttons means the first start goes straight into a level rather than
                // the level menu.
                Assert.DoesNotContain(screen, l => l.StartsWith("tap Level "));
                // The bottom row holds the preset letters of the first shipped level, a tutorial.
                string first = File.ReadLines(Directory.GetFiles(Path.Combine(HostProcess.folder, "Resources"), "levels_en.*").Single()).First();
                // The first line of the shipped English levels file must be a tutorial level.
                Assert.Contains("tutseq:", first);
                // Substring(2) drops the "d:" key and leaves the block string.
                string blocks = first.Split(';').Single(pair => pair.StartsWith("d:")).Substring(2);
                // Blocks are two characters each, and a '.' first character shows as an empty
                // cell. Otherwise the second character is the letter. Blocks 49..55 are the bottom
                // row of the 7-wide, 8-row board; for example, block 49 starts at character 98.
                string bottom = string.Join(" ", Enumerable.Range(49, 7).Select(i => blocks[2 * i] == '.' ? "." : blocks[2 * i + 1].ToString()));
                string[] board = screen.Where(l => l.StartsWith("board y=")).ToArray();
                Assert.Equal(8, board.Length);
                // The board prints its 8 rows from the top, so the last "board y=" line must end
                // with that bottom row.
                Assert.EndsWith(": " + bottom, board.Last());
            }

            // A second start with the same data folder asks neither question.
            using (var host = new HostProcess(data))
            {
                // The asserts run on every snapshot until the game view shows, so either question
                // appearing at any point fails the test.
                host.ShowUntil(s =>
                {
                    Assert.DoesNotContain("tap EnglishButton", s);
                    Assert.DoesNotContain("tap ApproveButton", s);
                    return s.Contains("base view: GameView");
                });
            }
        }
    }
}
