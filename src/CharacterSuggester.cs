/*
 * Loads a word trie for a language and answers word queries against it. LoadWordlist stores the
 * trie as a Task, optionally followed by a by-length index. Every later query reads dict.Result,
 * so it blocks until loading ends and needs LoadWordlist to have run first. Random-word and
 * next-letter requests snapshot the board into a Grid, search it with WordPaths on a thread-pool
 * task and store that task. The matching Get methods poll the task and return an empty value until
 * it finishes.
 */
using Ralbevel;
using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class CharacterSuggester {
    public struct RandomWord {
        public string word;
        public List<Point> points;
    }

    /// <summary>
    /// Null until the load step inside LoadWordlist runs; Clone shares this same task, so copies
    /// reuse one loaded trie.
    /// </summary>
    Task<Trie> dict;
    Task<WordsIndexedByLength> lengthDictOrNull;
    /// <summary>
    /// Holds only the latest request; a new request replaces the old task, and the Get methods read
    /// just this newest one.
    /// </summary>
    Task<RandomWord?> randomWordTask;
    Task<char> nextCharacterTask;

    public CharacterSuggester() { }

    private static CharacterSuggester s_Instance = null;
    public static CharacterSuggester instance {
        get {
            if (s_Instance == null) {
                s_Instance = new CharacterSuggester();
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// The copy shares the loaded trie and length index but starts with no pending random-word or
    /// next-letter request, so its requests never overwrite this instance's results.
    /// </summary>
    public CharacterSuggester Clone() {
        return new CharacterSuggester {
            dict = this.dict,
            lengthDictOrNull = this.lengthDictOrNull
        };
    }

    /// <summary>
    /// Depth-first match of letters against the trie, consuming one character per level. A '*'
    /// tries every child in GetChildren order and keeps the first that leads to a full match. A
    /// match needs all letters consumed on a node marked isIncluded, so only words of exactly the
    /// pattern's length count. Example: "c*t" follows 'c', then each child, then 't', and returns
    /// the prefix of the first included node, such as "cat"; with no match it returns null.
    /// </summary>
    private string IsWord(Trie.Node node, string letters) {
        if (string.IsNullOrEmpty(letters)) {
            if (node.isIncluded) {
                return node.GetPrefix();
            }
        } else {
            string rest = letters.Remove(0, 1);
            if(letters[0] == '*') {
                foreach(var child in node.GetChildren()) {
                    var word = IsWord(child, rest);
                    if(word != null) {
                        return word;
                    }
                }
            } else {
                var childNode = node.GetChild(letters[0]);
                if (childNode.HasValue) {
                    var word = IsWord(childNode.Value, rest);
                    if (word != null) {
                        return word;
                    }
                }
            }
        }
        return null;
    }

    public Ralbevel.CoroutineTask LoadWordlist(string languageCode, bool loadWordsIndexedByLength) {
        string[] assets = new string[] { "words_" + languageCode + ".trie" };
        return Ralbevel.CoroutineTask.FromFactory(() =>
            ResourceUtils.LoadAsync<TextAsset>(assets[0]).Transform(textAsset => textAsset.bytes).AndThenAsync(bytes => {
                // The trie is parsed on a worker thread; the coroutine returned below completes
                // when that work, or the index built from it, finishes.
                dict = Task.Run(() => {
                    using (MemoryStream stream = new MemoryStream(bytes, false)) {
                        return Trie.Load(stream);
                    }
                });
                if (loadWordsIndexedByLength) {
                    // Reads dict.Result inside its own task, so the index build waits for the trie
                    // without blocking the caller.
                    lengthDictOrNull = Task.Run(() => new WordsIndexedByLength(dict.Result));
                    return ThreadingUtils.ThreadBasedTaskToCoroutineTask(lengthDictOrNull).IgnoreValue();
                } else {
                    return ThreadingUtils.ThreadBasedTaskToCoroutineTask(dict).IgnoreValue();
                }
            }));
    }

    public WordsIndexedByLength GetWordsIndexedByLength() {
        if (this.lengthDictOrNull == null) {
            UnityEngine.Debug.LogError("Loading of WordsIndexedByLength not started. Loading synchronously!");
            // Fallback for when LoadWordlist ran without the index: the index is built now, and
            // Result blocks the calling thread until it is done.
            this.lengthDictOrNull = Task.Run(() => new WordsIndexedByLength(dict.Result));
        }
        return this.lengthDictOrNull.Result;
    }

    // returns the longest word at some point in the given string
    public string ContainsWord(string word) {
        // Returns null when no trie is loaded or the input is empty; otherwise the whole pattern,
        // '*' wildcards included, is matched from the root.
        if(this.dict != null && !string.IsNullOrEmpty(word)) {
            return IsWord(this.dict.Result.rootNode, word);
        }
        return null;
    }

    public Task<RandomWord?> RequestRandomWord(GameBoard board) {
        var grid = Grid.BuildFromBoard(board);
        // The Grid snapshot is taken on the calling thread; only the path search runs in the
        // background.
        this.randomWordTask = GenerateRandomWordInTheBackground(this.dict.Result, grid);
        return this.randomWordTask;
    }

    public static Task<RandomWord?> GenerateRandomWordInTheBackground(Trie dict, Grid grid) {
        return Task.Run(() => LogAndRethrowExceptions<RandomWord?>(() => {
            var wordPaths = new WordPaths(dict, grid);
            var entry = wordPaths.getRandomEntry();
            if (entry != null) {
                return new RandomWord {
                    word = entry.word,
                    points = new List<Point>(entry.path)
                };
            }
            return null;
        }));
    }

    public string GetRandomWordString() {
        // Returns an empty string while the search runs or when it found no word; a faulted task
        // makes Result throw.
        if(this.randomWordTask != null && this.randomWordTask.IsCompleted) {
            if(this.randomWordTask.Result.HasValue) {
                return this.randomWordTask.Result.Value.word;
            }
        }
        return string.Empty;
    }

    public List<Point> GetRandomWordPoints() {
        if(this.randomWordTask != null && this.randomWordTask.IsCompleted) {
            if(this.randomWordTask.Result.HasValue) {
                return this.randomWordTask.Result.Value.points;
            }
        }
        return null;
    }

    public void RequestNextCharacter(int x, int y, LetterSpawner spawner) {
        var grid = Grid.BuildFromSpawner(spawner);
        this.nextCharacterTask = GetNextCharacterInTheBackground(x, y, grid);
    }

    /// <summary>
    /// Sorts the WordPaths entries passing through (x, y), picks uniformly among the first ten (or
    /// among all of them if fewer), and returns that entry's letter at the cell in upper case.
    /// Example: 25 entries give random.Next(0, 10), an index from 0 to 9. With no entries it
    /// returns 'A'.
    /// </summary>
    Task<char> GetNextCharacterInTheBackground(int x, int y, Grid grid) {
        return Task.Run(() => LogAndRethrowExceptions(() => {
            var wordPaths = new WordPaths(dict.Result, grid);
            var entries = wordPaths.getEntriesAt(x, y);
            entries.Sort();
            if (entries.Count > 0) {
                System.Random random = new System.Random();
                int max = Mathf.Min(entries.Count, 10);
                int randIndex = random.Next(0, max);
                return Char.ToUpper(entries[randIndex].charAt(x, y));
            } else {
                return 'A';
            }
        }));
    }

    public string GetNextCharacterIfReady() {
        // Returns an empty string until the latest request finishes; after that, every call
        // returns the same letter until RequestNextCharacter runs again.
        if (this.nextCharacterTask != null && this.nextCharacterTask.IsCompleted) {
            return this.nextCharacterTask.Result.ToString();
        }
        return String.Empty;
    }

    /// <summary>
    /// Runs the search synchronously on the calling thread and blocks until the trie is loaded.
    /// </summary>
    public WordPaths.Entry GetLongestEntry(LetterSpawner spawner) {
        Grid grid = Grid.BuildFromSpawner(spawner);
        WordPaths wordFinder = new WordPaths(dict.Result, grid);
        return wordFinder.getLongestEntry();
    }

    /// <summary>
    /// Exceptions thrown on Task.Run threads surface only when Result is read, so they are logged
    /// to the Unity console here before being rethrown into the task.
    /// </summary>
    private static T LogAndRethrowExceptions<T>(System.Func<T> func) {
        try {
            return func.Invoke();
        } catch (System.Exception ex) {
            Debug.LogError(ex);
            throw ex;
        }
    }
}
