/*
 * Fills blank letter slots of a 7x8 preset level with dictionary words. Preprocess turns the
 * blocks into a Grid in which fillable blanks are '*'. Config math expressions scaled by
 * difficulty then produce word specs (length, starting direction, turn count). For each spec, up
 * to three attempts pick a weighted word and walk a path through '*' cells or cells already
 * holding the needed letter; only a path that fits completely is written to the grid. Finally the
 * letters are copied onto cloned Normal blocks, and any error leaves the original blocks in use.
 */
using Ralbevel;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Ralbevel.MathExprs;

public class LevelPreprocessor {
    /// <summary>
    /// Defaults for each expression; each one is evaluated against a Context holding "difficulty"
    /// in [0, 1] and the shared random generator, plus num_slots, word_length or base_weight where
    /// the caller sets them.
    /// </summary>
    public class Options {
        public bool enabled = false;
        /// <summary>
        /// Example: 20 '*' slots at difficulty 0.5 give 20 * max(0.2, 0.5) = 10 letters to fill; at
        /// difficulty 1 the floor keeps 20 * 0.2 = 4.
        /// </summary>
        public MathExpr lettersToTryToFill = MathExpr.Parse("num_slots * max(0.2, 1 - difficulty)");
        public MathExpr startLeftToRight = MathExpr.Parse("randomGaussian(1 - difficulty, 1)");
        public MathExpr lettersInWord = MathExpr.Parse("round(clamp(randomGaussian(4 + difficulty * 4, 4), 4, 8))");
        public MathExpr directionChangesInWord = MathExpr.Parse("round(clamp(randomUniform(0, 1) + randomUniform(0, difficulty * 4), 0, 4))");
        public MathExpr wordWeight = MathExpr.Parse("base_weight * (1 - 0.5 * difficulty)");

        /// <summary>
        /// Any exception while reading the backend config discards partial overrides and returns
        /// plain defaults, which leaves the preprocessor disabled.
        /// </summary>
        public static Options FromCurrentConfig() {
            var defaults = new Options();
            try {
                var cfgPrep = GameConfigFromBackend.current.levelPreprocessor;
                defaults.enabled = cfgPrep.enabled;
                MaybeOverride(ref defaults.lettersToTryToFill, cfgPrep.lettersToTryToFill);
                MaybeOverride(ref defaults.startLeftToRight, cfgPrep.startLeftToRight);
                MaybeOverride(ref defaults.lettersInWord, cfgPrep.lettersInWord);
                MaybeOverride(ref defaults.directionChangesInWord, cfgPrep.directionChangesInWord);
                MaybeOverride(ref defaults.wordWeight, cfgPrep.wordWeight);
                return defaults;
            } catch (Exception exc) {
                Debug.LogException(exc);
                return new Options();
            }
        }

        /// <summary>
        /// A null or empty string keeps the default, and an unparsable string is logged and also
        /// keeps the default, so one bad expression does not discard the others.
        /// </summary>
        private static void MaybeOverride(ref MathExpr expr, string opt) {
            if (opt != null && opt != string.Empty) {
                try {
                    expr = MathExpr.Parse(opt);
                } catch (Exception ex) {
                    Debug.LogError("Failed to parse math expression: " + opt);
                    Debug.LogException(ex);
                }
            }
        }
    }

    readonly Options options;
    /// <summary>
    /// A single generator serves both the picks in this class and the random functions inside the
    /// expressions, through SetRng.
    /// </summary>
    readonly NiceRandom rng;

    public LevelPreprocessor(Options options) {
        this.options = options;
        this.rng = new NiceRandom();
    }

    /// <summary>
    /// Returns the very same originalBlocks list when disabled or when an exception occurs;
    /// otherwise it returns a new list of clones. An out-of-range difficulty such as 1.3 is clamped
    /// to 1.
    /// </summary>
    public List<Level.PresetBlock> Preprocess(List<Level.PresetBlock> originalBlocks, WordsIndexedByLength words, float difficulty) {
        if (!options.enabled) {
            // When disabled, don't do anything, because we don't want to risk adding bugs.
            return originalBlocks;
        }
        try {
            Log("Preprocessing level");
            if (difficulty < 0f || difficulty > 1f) {
                Debug.LogWarning("LevelPreprocessor got a difficulty that's out of range: " + difficulty);
                difficulty = Mathf.Clamp01(difficulty);
            }

            var grid = Grid.BuildFromBlocks(originalBlocks);
            var wordSpecs = GenerateWordSpecs(grid, difficulty);
            
            foreach(var wordSpec in wordSpecs) {
                Log(wordSpec.ToString());
                const int maxRetries = 3;
                // Each attempt draws a new word and start point. A spec that fails all three
                // attempts is simply skipped, and failed attempts leave no letters, because the
                // grid changes only on success.
                for (int i = 0; i < maxRetries; i++) {
                    if (TryAddWordToGrid(grid, wordSpec, words, difficulty)) {
                        break;
                    } else {
                        Log("Failed to place word (attempt " + i + ")");
                    }
                }
            }

            // The clones keep originalBlocks unchanged for callers that still hold them.
            var result = originalBlocks.Select(b => b.Clone()).ToList();
            ApplyGridChanges(grid, result);
            return result;
        } catch (System.Exception ex) {
            Debug.LogException(ex);
            return originalBlocks;
        }
    }

    /// <summary>
    /// A fresh context per evaluation keeps variables such as word_length and base_weight from
    /// carrying over into unrelated expressions.
    /// </summary>
    private MathExpr.Context NewContext(float difficulty) {
        var ctx = new MathExpr.Context();
        ctx.SetRng(rng.UnderlyingSystemRandom);
        ctx["difficulty"] = difficulty;
        return ctx;
    }

    // randomly generate which words to insert into the empty grid
    // that is: how long should each word be, which dir should it start in, 
    // and how many direction changes it should have
    private List<WordSpec> GenerateWordSpecs(Grid grid, float difficulty) {
        // first generate number of maximum words to insert overall, based on number of slots available
        int emptySlots = grid.Points().Count(pt => grid.Get(pt) == Grid.ANY_CHAR);

        // see "LevelPreprocessor.Options" for the variables in this context 
        var ctx = NewContext(difficulty);
        ctx["num_slots"] = emptySlots;
        // num_slots counts only '*' cells (blank Normal or Reusable blocks), not '_' cells.
        int numLettersToFill = MathUtils.RoundToInt(options.lettersToTryToFill.Evaluate(ctx));

        // then loop to generate maximum amount of word specs (word specs are the - specification for a word)
        var wordSpecs = new List<WordSpec>();
        int nLettersLeftToFillForSpecs = numLettersToFill;
        // Stops once the specs' lengths cover the target, so the total can overshoot: a target of
        // 10 with lengths 5, 4 and 6 leaves 5, then 1, then -5, giving three specs and 15 letters.
        // A target of 0 or less gives no specs.
        while (nLettersLeftToFillForSpecs > 0) {
            ctx = NewContext(difficulty);
            // When this is false, PickStartingDirection chooses among NORTH, WEST and SOUTH.
            bool startLeftToRight = options.startLeftToRight.Evaluate(ctx) > 0; // if the number is >0, then direction starts left to roght (east), else, north
            int numLettersInWord = MathUtils.RoundToInt(options.lettersInWord.Evaluate(ctx));
            // word_length is set before the turn count is evaluated, so a configured
            // directionChangesInWord expression can depend on it.
            ctx["word_length"] = numLettersInWord;
            int numDirChangesInWord = MathUtils.RoundToInt(options.directionChangesInWord.Evaluate(ctx));
            wordSpecs.Add(new WordSpec {
                startLeftToRight = startLeftToRight,
                numLetters = numLettersInWord,
                numTurns = numDirChangesInWord
            });
            nLettersLeftToFillForSpecs -= numLettersInWord;
        }
        return wordSpecs;
    }

    /// <summary>
    /// Each next letter must go to an in-bounds cell that is either '*' or already holds that same
    /// letter, and not to a cell used earlier in this word. Going straight is preferred; a turn is
    /// forced at segment ends or when the way ahead is blocked. Placements are collected and
    /// written only after the whole word fits, so a false result leaves the grid unchanged.
    /// </summary>
    private bool TryAddWordToGrid(Grid grid, WordSpec spec, WordsIndexedByLength words, float difficulty) {
        // find a word
        string word = PickWord(words, spec.numLetters, difficulty);
        if (word == null) {
            return false;
        }

        // find path
        var placements = new List<LetterPlacement>();
        // returns true if the letter is in bounds and is not being overridden by another letter
        Func<int, int, char, bool> canPlaceLetterAtPoint = (px, py, ch) => 
            grid.IsInBounds(px, py) && 
            grid.Get(px, py) == ch &&
            !placements.Exists(p => p.x == px && p.y == py);

        // Used only to bias the start point; example: 7 letters with 2 turns give 7 / 3 = 2.
        int firstSegmentLength = spec.numLetters / (spec.numTurns + 1);
        
        Direction.Dir dir = PickStartingDirection(spec);
        // Copied so that shuffling never reorders the shared Direction.values array.
        Direction.Dir[] allDirections = (Direction.Dir[])Direction.values.Clone();

        int x, y;
        if (!PickStartingPoint(grid, dir, firstSegmentLength, out x, out y)) {
            return false;
        }

        // The first letter always lands on a '*' cell, because PickStartingPoint only returns such
        // cells.
        for (int i = 0; i < word.Length; i++) {
            placements.Add(new LetterPlacement(x, y, word[i]));
            if (i == word.Length - 1) {
                break; // the word is placed; no cell is needed after its last letter
            }

            bool shouldChangeDir = SpecSaysWeShouldChangeDirection(spec, word.Length, i);
            int newX = x + Direction.Dx(dir), newY = y + Direction.Dy(dir);
            char nextLetter = word[i + 1];
            bool canContinueStraight = canPlaceLetterAtPoint(newX, newY, nextLetter) || 
                                       canPlaceLetterAtPoint(newX, newY, Grid.ANY_CHAR);
            if (shouldChangeDir || !canContinueStraight) {
                // try to find another direction that's empty or contains the next character
                newX = x;
                newY = y;
                rng.Shuffle(allDirections);
                bool foundDir = FindNewDir(allDirections, canPlaceLetterAtPoint, nextLetter, ref dir, ref newX, ref newY);
                if (!foundDir) {
                    // if we can't, try again but try empty spaces only
                    foundDir = FindNewDir(allDirections, canPlaceLetterAtPoint, Grid.ANY_CHAR, ref dir, ref newX, ref newY);
                }
                // if empty spaces too don't work, then we've failed
                if (!foundDir) {
                    return false;
                }
            }
            x = newX;
            y = newY;
        }

        Log("Placed word " + word + ": " + string.Join(", ", placements.Select(p => "("+p.x+","+p.y+")").ToArray()));

        foreach (var placement in placements) {
            grid.Set(placement.x, placement.y, placement.letter);
        }

        return true;
    }

    // pick a random word, using weights from a MathExpr that's provided in the config
    // with ctx["base_weight"] as the base weight.
    private string PickWord(WordsIndexedByLength allWords, int numLetters, float difficulty) {
        const int numCandidates = 30;
        var candidateWords = allWords.GetWords(numLetters);
        if (candidateWords.Count == 0) {
            return null;
        }

        var ctx = NewContext(difficulty);
        ctx["word_length"] = numLetters; // only needed in the math expression for base_weight
        var weightedCandidates = new WeightedList<string>();
        for (int i = 0; i < numCandidates; i++) {
            var candidateWord = rng.FromList(candidateWords);
            ctx["base_weight"] = AverageLetterWeight(candidateWord);
            float weight = (float)options.wordWeight.Evaluate(ctx);
            weightedCandidates.Add(weight, candidateWord);
        }
        return weightedCandidates.GetRandomElement(rng.UnderlyingSystemRandom);
    }

    /// <summary>
    /// Integer sum, then float division: letter weights 3, 1 and 2 give 6 / 3 = 2.0.
    /// </summary>
    private float AverageLetterWeight(string word) {
        if (word.Length == 0) {
            return 0;
        }
        int totalWeight = 0;
        for (int i = 0; i < word.Length; i++) {
            totalWeight += LetterGenerator.GetLetterWeight(word[i]);
        }
        return (float)totalWeight / word.Length;
    }

    /// <summary>
    /// The random case is expected to be 0, 1 or 2; any other result is logged and falls back to
    /// NORTH.
    /// </summary>
    Direction.Dir PickStartingDirection(WordSpec spec) {
        if (spec.startLeftToRight) {
            return Direction.Dir.EAST;
        } else {
            switch (rng.IntRange(0, 3)) {
                case 0: return Direction.Dir.NORTH;
                case 1: return Direction.Dir.WEST;
                case 2: return Direction.Dir.SOUTH;
            }
            Debug.LogError("bad result from NiceRandom.IntRange");
            return Direction.Dir.NORTH;
        }
    }

    /// <summary>
    /// Draws a random start that tends to leave room for the first segment in the chosen direction,
    /// then scans for the nearest '*' cell. For horizontal directions it steps down the column, and
    /// at y = 0 it moves one column in the direction and restarts at y = 7. For vertical directions
    /// it steps left along the row, and at x = 0 it moves one row in the direction and restarts at
    /// x = 6. Example: EAST from (2, 3) checks (2, 2), (2, 1), (2, 0), (3, 7) and so on.
    /// </summary>
    private bool PickStartingPoint(Grid grid, Direction.Dir dir, int firstSegmentLength, out int x, out int y) {
        bool tryVertical;
        switch (dir) {
            case Direction.Dir.EAST:
                x = rng.IntRange(0, UnityEngine.Mathf.Max(0, 7 - firstSegmentLength));
                y = rng.IntRange(0, 8);
                tryVertical = false;
                break;
            case Direction.Dir.NORTH:
                x = rng.IntRange(0, 7);
                y = rng.IntRange(0, UnityEngine.Mathf.Max(0, 8 - firstSegmentLength));
                tryVertical = true;
                break;
            case Direction.Dir.WEST:
                x = rng.IntRange(UnityEngine.Mathf.Max(0, 7 - firstSegmentLength), 7);
                y = rng.IntRange(0, 8);
                tryVertical = false;
                break;
            default:
                x = rng.IntRange(0, 7);
                y = rng.IntRange(UnityEngine.Mathf.Max(0, 8 - firstSegmentLength), 8);
                tryVertical = true;
                break;
        }

        // Ends either on a '*' cell or on leaving the grid, which reports failure with (-1, -1);
        // each wrap moves one column or row toward the edge, so the loop cannot run forever.
        while (true) {
            if (!grid.IsInBounds(x, y)) {
                x = -1;
                y = -1;
                return false;
            } else if (grid.Get(x, y) == Grid.ANY_CHAR) {
                return true;
            }

            if (tryVertical) {
                if (x > 0) {
                    x--;
                } else {
                    x = 7 - 1;
                    y += Direction.Dy(dir);
                }
            } else {
                if (y > 0) {
                    y--;
                } else {
                    x += Direction.Dx(dir);
                    y = 8 - 1;
                }
            }
        }
    }

    /// <summary>
    /// Example: 8 letters with 3 turns give segmentLength 2, so turns happen after indices 1, 3 and
    /// 5. The last index, 7, never turns, because the caller stops there. With zero turns, or with
    /// at least as many turns as letters, this never asks for a turn, though blocked paths still
    /// turn.
    /// </summary>
    private bool SpecSaysWeShouldChangeDirection(WordSpec spec, int wordLength, int i) {
        if (spec.numTurns > 0 && spec.numTurns < wordLength) {
            // there are lots of direction/turn changes; use a simple heuristic to
            // decide whether to change direction every loop iteration: at the end of each of the
            // numTurns + 1 segments, the first of which is firstSegmentLength long
            int segmentLength = wordLength / (spec.numTurns + 1);
            return (i % segmentLength) == (segmentLength - 1);
        }
        return false;
    }

    /// <summary>
    /// Tries the directions in the shuffled order, skipping the current one. On success it updates
    /// x, y and dir by ref; on failure it leaves them unchanged. After the first letter, the
    /// reverse direction always points at the previous letter's cell, which the availability check
    /// rejects.
    /// </summary>
    private bool FindNewDir(Direction.Dir[] allDirections, Func<int, int, char, bool> isAvailable,
            char wantedChar, ref Direction.Dir dir, ref int x, ref int y) {
        for (int i = 0; i < allDirections.Length; i++) {
            var candidateDir = allDirections[i];
            if (candidateDir != dir) {
                var newX = x + Direction.Dx(candidateDir);
                var newY = y + Direction.Dy(candidateDir);
                if (isAvailable(newX, newY, wantedChar)) {
                    x = newX;
                    y = newY;
                    dir = candidateDir;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same index mapping as BuildFromBlocks. Only Normal blocks receive letters,
    /// uppercased, so preset letters come back in upper case; cells still '*' keep their original
    /// value.
    /// </summary>
    private void ApplyGridChanges(Grid grid, List<Level.PresetBlock> blocks) {
        for (int x = 0; x < 7; x++) {
            for (int y = 0; y < 8; y++) {
                int blockIndex = (7 - y) * 7 + x;
                if (blocks[blockIndex].blockType == Level.PresetBlock.BlockType.Normal) {
                    var ch = grid.Get(x, y);
                    if (ch != Grid.ANY_CHAR) {
                        blocks[blockIndex].letter = (String.Empty + ch).ToUpper();
                    }
                }
            }
        }
    }

    private static void Log(string msg) {
    }

    struct WordSpec {
        public bool startLeftToRight;
        public int numLetters;
        public int numTurns;

        public override string ToString() {
            return "WordSpec(ltr=" + startLeftToRight + ", letters=" + numLetters + ", turns=" + numTurns + ")";
        }
    }

    /// <summary>
    /// A letter staged for a cell until the whole word is known to fit.
    /// </summary>
    struct LetterPlacement {
        public int x;
        public int y;
        public char letter;

        public LetterPlacement(int x, int y, char letter) {
            this.x = x;
            this.y = y;
            this.letter = letter;
        }
    }
}
