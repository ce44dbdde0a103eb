using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralbevel.MathExprs;
using Xunit;

namespace Game.Tests
{
    // The preprocessor that lays words into a level's empty blocks (enabled by the game config).
    public class LevelPreprocessorTests : IDisposable
    {
        private readonly string previousRoot = UnityEngine.Resources.root;

        // The letters of the language are loaded first, as in the game.
        public LevelPreprocessorTests()
        {
            UnityEngine.Resources.root = EngineLoop.Start();
            File.WriteAllText(Path.Combine(UnityEngine.Resources.root, "letters_zz.txt"), DataFileTests.Letters);
            Player.SetLanguageCodeFromLoadingPhase("zz");
            LetterGenerator.LoadLetters();
        }

        public void Dispose() { UnityEngine.Resources.root = previousRoot; }

        // One word of the given length and number of turns, starting left to right.
        private static LevelPreprocessor OneWord(int letters, int turns)
        {
            return new LevelPreprocessor(new LevelPreprocessor.Options
            {
                enabled = true,
                lettersToTryToFill = MathExpr.Parse("" + letters),
                startLeftToRight = MathExpr.Parse("1"),
                lettersInWord = MathExpr.Parse("" + letters),
                directionChangesInWord = MathExpr.Parse("" + turns),
                wordWeight = MathExpr.Parse("1")
            });
        }

        // Blocks row by row from the top; the open rows (counted from the bottom) are empty letters.
        private static List<Level.PresetBlock> Blocks(int openRows)
        {
            return Enumerable.Range(0, 56).Select(i => new Level.PresetBlock
            {
                blockType = 7 - i / 7 < openRows ? Level.PresetBlock.BlockType.Normal : Level.PresetBlock.BlockType.Empty
            }).ToList();
        }

        private static WordsIndexedByLength Words(params string[] words)
        {
            return new WordsIndexedByLength(Trie.BuildFromStringArray(words));
        }

        [Fact]
        public void AWordThatEndsAtTheEdgeIsPlaced()
        {
            // Only the bottom row is open: the word runs along it to the last column.
            var result = OneWord(7, 0).Preprocess(Blocks(1), Words("example"), 0.5f);
            Assert.Equal("EXAMPLE", string.Concat(result.Skip(49).Select(b => b.letter)));
        }

        [Fact]
        public void MoreTurnsThanLettersStillPlaceTheWord()
        {
            var result = OneWord(4, 5).Preprocess(Blocks(8), Words("cats"), 0.5f);
            Assert.Equal("ACST", string.Concat(result.Select(b => b.letter).OrderBy(l => l)));
        }
    }
}
