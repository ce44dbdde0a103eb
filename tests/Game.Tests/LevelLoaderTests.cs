/*
 * Checks how LevelLoader.ParseLevel reads one level line made of "key:value" pairs joined by ';'
 * and ending in a "d:" field of 56 two-character blocks. Blocks pads a given tail with ".." pairs
 * so that a test only writes the bottom blocks. The tests cover how each field maps to a Level
 * member, the order in which the objective is chosen, reading decimals the same under any culture,
 * and lines that must throw.
 */
using System;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class LevelLoaderTests
    {
        // 56 two-character blocks, row by row from the top: digits are tutorial steps.
        private static string Blocks(string lastRows) { return string.Concat(Enumerable.Repeat("..", 56 - lastRows.Length / 2)) + lastRows; }

        [Fact]
        public void ValidLineGivesItsRules()
        {
            // The six blocks land at 50..55: "1C", "2A" and "3T" carry tutorial steps 1..3. "NS",
            // "FO" and "EX" fill blocks 53..55, and the asserts below expect 54 to be frozen and
            // 55 hidden with letter X.
            string d = Blocks("1C2A3TNSFOEX");
            // The trailing '\r' must not end up in the blocks, an empty "tut:" value still marks
            // the level as a tutorial, and "ghost:50" turns block 50 into a ghost block even
            // though its entry is a tutorial step.
            var level = LevelLoader.ParseLevel("ver:1;n:Cats;tl:90s;wl:12;ca:t;f:Banana;tut:;ghost:50;aw:cat,act;bdr:3.5;d:" + d + "\r");

            Assert.Equal("Cats", level.name);
            Assert.Equal(Objective.ClearSameLetter, level.objective);
            // The "ca:t" value comes back upper-case, and it sets the ClearSameLetter objective.
            Assert.Equal("T", level.lettersToClear);
            Assert.Equal(90, level.timeLimit);
            Assert.Equal(12, level.wordLimit);
            Assert.Equal(Level.Fruit.Banana, level.fruit);
            Assert.True(level.tutorial);
            Assert.Equal(3.5f, level.letterSpawnTime);
            Assert.Equal(new[] { "cat", "act" }, level.allowedWords);
            Assert.Equal(Level.PresetBlock.BlockType.Ghost, level.blocks[50].blockType);
            Assert.Equal(Level.PresetBlock.BlockType.Normal, level.blocks[52].blockType);
            Assert.Equal(Level.PresetBlock.BlockType.Frozen, level.blocks[54].blockType);
            Assert.Equal(Level.PresetBlock.BlockType.Hidden, level.blocks[55].blockType);
            Assert.Equal("X", level.blocks[55].letter);
            // Steps 1..3 at blocks 50..52 (columns 1..3 of the bottom row), then the closing (-1,-1).
            Assert.Equal(new[] { "1,0", "2,0", "3,0", "-1,-1" }, level.tutorialBlocks.Select(p => p.ToString()));
        }

        [Fact]
        public void ObjectiveFollowsDiamondsThenScoreThenLetters()
        {
            // "DANA" fills blocks 54 and 55, and one diamond is counted. A diamond gives
            // ButtonAtStart even though "sg" and "ca" are also present.
            var diamonds = LevelLoader.ParseLevel("sg:500;ca:a;d:" + Blocks("DANA"));
            Assert.Equal(Objective.ButtonAtStart, diamonds.objective);
            Assert.Equal(1, diamonds.diamonds);

            // Without diamonds, the score goal wins over the "ca" letter.
            var score = LevelLoader.ParseLevel("sg:500;ca:a;d:" + Blocks(""));
            Assert.Equal(Objective.Score, score.objective);
            Assert.Equal(500, score.scoreGoal);

            // With no rules at all, the defaults are a 10000 score goal, -1 for the time and word
            // limits, and the Apple fruit.
            var unlimited = LevelLoader.ParseLevel("d:" + Blocks(""));
            Assert.Equal(10000, unlimited.scoreGoal);
            Assert.Equal(-1, unlimited.timeLimit);
            Assert.Equal(-1, unlimited.wordLimit);
            Assert.Equal(Level.Fruit.Apple, unlimited.fruit);
        }

        [Fact]
        public void SpawnTimeReadsTheSameOnADeviceThatWritesDecimalCommas()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // fi-FI writes decimals with a comma, so "3.5" only reads as 3.5 if the parse does not
            // follow the current culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
            try
            {
                Assert.Equal(3.5f, LevelLoader.ParseLevel("bdr:3.5;d:" + Blocks("")).letterSpawnTime);
            }
            finally
            {
                // The culture is restored in finally so other tests on this thread keep their own.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("#N/A")]
        [InlineData("n:x;;d:")]
        [InlineData("n:x;d:NA")]
        [InlineData("ver:2;d:@")]
        [InlineData("tl:ninety;d:@")]
        public void InvalidLinesAreRefused(string line)
        {
            // "@" becomes a full 56-block string, so the "ver:2" and "tl:ninety" cases are refused
            // for that field alone. The other cases fail on an empty line, "#N/A", an empty pair
            // with an empty block string, and a block string only two characters long.
            Assert.ThrowsAny<Exception>(() => LevelLoader.ParseLevel(line.Replace("@", Blocks(""))));
        }
    }
}
