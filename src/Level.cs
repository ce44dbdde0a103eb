/*
 * Holds the static table of level rules loaded from config and tracks which level is current, last
 * played and unlocked. Init must run first: it copies the rules, counts the leading
 * initial-tutorial levels and builds a hash-to-index map. Initial tutorials get negative level
 * indices and the first regular level is 0; GetLevelRules converts an index back to a list
 * position. Progress is stored in PlayerPrefs under keys ending in Player.languageCode, so each
 * language keeps its own progress.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using System.Linq;

public class Level : MonoBehaviour
{
    #region definitions
    public enum Fruit
    {
        Apple, Banana, Eggplant, Carambola, Grapes, Orange, Pear, Pineapple, Tomato, 
        Beetroot, Mangosteen, Dragonfruit, Noni, Watermelon, Bacuri, None
    }

    public class LevelRules
    {
        public string name;
        public string description;
        public string backgroundText;
        public int timeLimit;
        public int wordLimit;
        public int startRows;
        public float letterSpawnTime;
        public float letterSpawnTimeReduction;
        public float letterSpawnTimeReductionTime;
        public int diamondDropRate;
        public int frozenDropRate;
        public bool hasGems = true;
        public Objective objective;
        public Fruit fruit;
        public int diamonds;
        public int scoreGoal;
        public string lettersToClear;
        public List<PresetBlock> blocks;
        public List<Point> tutorialBlocks;
        public bool tutorial;
        public bool partOfInitialTutorialSequence;
        public bool skipObjectiveScreen;
        public bool gemTutorial;
        public bool drawTutorial;
        public bool dragTutorial;
        public bool mpTut;
        public bool remainingMovesTutorial;
		public List<string> allowedWords;
        public string blockData;
        public string hash;
    }

    public class PresetBlock
    {
        public enum BlockType
        {
            Empty, Normal, Frozen, Diamond, Hidden, Reusable, Ghost
        }
        public BlockType blockType;
        public string letter = string.Empty;

        /// <summary>
        /// MemberwiseClone makes a shallow copy; since the only fields are an enum and a string,
        /// changing the copy's fields leaves the original untouched.
        /// </summary>
        public PresetBlock Clone()
        {
            return (PresetBlock)this.MemberwiseClone();
        }
    }
    #endregion

    const int lastSupportedLevelIndex = 149;
    static string lastLevelPrefKeyPrefix = "last_level";
    public static string unlockedLevelPrefKeyPrefix = "unlocked_level_";

    static List<LevelRules> levelRulesList = new List<LevelRules>();
    static Dictionary<string, int> hashes = new Dictionary<string, int>();
    static LevelRules multiplayerLevel = new LevelRules();

    /// <summary>
    /// When nothing is stored for the current language, reads return firstLevelIndex; each write
    /// saves PlayerPrefs immediately.
    /// </summary>
    public static int lastLevelPlayed
    {
        get {
			return PlayerPrefs.GetInt( Level.lastLevelPrefKeyPrefix + Player.languageCode, firstLevelIndex );
		}
        set
        {
            PlayerPrefs.SetInt( Level.lastLevelPrefKeyPrefix + Player.languageCode, value );
            PlayerPrefs.Save();
        }
    }
    public static int unlockedLevel
    {
        get {
			return PlayerPrefs.GetInt( unlockedLevelPrefKeyPrefix + Player.languageCode, firstLevelIndex );
		}
        set
        {
            PlayerPrefs.SetInt( unlockedLevelPrefKeyPrefix + Player.languageCode, value );
            PlayerPrefs.Save();
        }
    }

    public static int numInitialTutorials { get; private set; }

    public static int firstLevelIndex {
        // Example: with three leading tutorial levels this is -3, so the tutorials are -3, -2 and
        // -1 and regular levels start at 0.
        get { return -numInitialTutorials; }
    }
    public static int lastLevelIndex {
        // Example: 200 levels with 3 tutorials gives min(149, 196) = 149, while 50 levels with 3
        // tutorials gives 46.
        get { return Mathf.Min( lastSupportedLevelIndex, levelRulesList.Count - 1 - numInitialTutorials ); }
    }

    public static bool IsValidLevelIndex( int index ) {
        return firstLevelIndex <= index && index <= lastLevelIndex;
    }
    public static bool IsInitialTutorialLevelIndex( int index ) {
        return firstLevelIndex <= index && index < 0;
    }

    public static void SetLastLevelAsCurrent()
    {
		// The stored index may be outside the current range, for example when the loaded config
		// has fewer levels. In that case it falls back to the first level instead of clamping.
		if( lastLevelPlayed < firstLevelIndex || lastLevelPlayed > lastLevelIndex) {
			SetCurrent( firstLevelIndex );
		} else {
			SetCurrent( lastLevelPlayed );
		}
    }

    public static void CompleteAllLevels()
    {
        // 9999 is above any lastLevelIndex, which is capped at 149.
        unlockedLevel = 9999;
    }
    public static bool allLevelsUnlockedForTesting {
        get { return false; }
    }

    public static void CompleteToLevel( int lev)
    {
        unlockedLevel = lev;
    }
    

    /// <summary>
    /// Returns the current level's fruit only if no level from 0 to unlockedLevel - 1 uses it.
    /// Tutorials with negative indices are not checked, and an unlockedLevel of 0 or below returns
    /// None at once.
    /// </summary>
    public static Fruit GetFruitIfFirstSeenInCurrentLevel()
    {
        if (unlockedLevel <= 0)
        {
            return Fruit.None;
        }

        Fruit newFruit = CurrentGame.level.fruit;

        for (int i = 0; i < unlockedLevel;i++ )
        {
            if (GetLevelRules(i).fruit == newFruit)
            {
                return Fruit.None;
            }
        }

        Debug.Log("new fruit " + ((int)newFruit));
        return newFruit;
    }

    public static void SetupMultiplayer()
    {
        Array v = Enum.GetValues(typeof(Fruit));
        Fruit chosenFruit = Fruit.None;
        while (chosenFruit == Fruit.None)
        {
            // Fruit.None is one of the enum values, so any draw that lands on it is repeated until
            // a real fruit comes up.
            chosenFruit = (Fruit)v.GetValue(UnityEngine.Random.Range(0, v.Length));
        }

        multiplayerLevel.fruit = chosenFruit;
        CurrentGame.level = multiplayerLevel;
        CurrentGame.currentLevel = -2;
    }

    public static void SetMPLevel(string levelData)
    {
        // Seeding from the level data makes the fruit draw below depend only on that string within
        // this run. It also resets the shared UnityEngine.Random state for every later caller.
        UnityEngine.Random.InitState(levelData.GetHashCode());

        Array v = Enum.GetValues(typeof(Fruit));
        Fruit chosenFruit = Fruit.None;
        while (chosenFruit == Fruit.None)
        {
            chosenFruit = (Fruit)v.GetValue(UnityEngine.Random.Range(0, v.Length));
        }

        multiplayerLevel.blockData = levelData;
        multiplayerLevel.fruit = chosenFruit;
    }

    public static void SetupSingleplayer()
    {
        SetLastLevelAsCurrent();
    }

    public static void SetCurrent( int index )
    {
        // An out-of-range index is logged and clamped to the nearer bound, so 200 becomes
        // lastLevelIndex before GetLevelRules converts it.
        if ( !IsValidLevelIndex( index ) ) {
            Debug.LogError( "Invalid level index: " + index + "; allowed range is " +
                            Level.firstLevelIndex + " to " + Level.lastLevelIndex + " (inclusive)" );
            if ( index < Level.firstLevelIndex ) {
                index = Level.firstLevelIndex;
            } else if ( index > Level.lastLevelIndex ) {
                index = Level.lastLevelIndex;
            }
        }

        LevelRules rules = Level.GetLevelRules( index );
        CurrentGame.level = rules;
        CurrentGame.currentLevel = index;
        
        Level.lastLevelPlayed = index;
    }

    public static LevelRules GetLevelRules( int index )
    {
        // Example: with firstLevelIndex -3, index -3 reads position 0 and index 0 reads position
        // 3.
        return Level.levelRulesList[ index - Level.firstLevelIndex ];
    }

    public static string GetLevelHash( int index )
    {
        return Level.GetLevelRules(index).hash;
    }

    public static int? GetLevelIndexByHash( string hash )
    {
        int result = 0;
        if (Level.hashes.TryGetValue( hash, out result ) ) {
            return result;
        }
        else {
            return null;
        }
    }

    public static int GetLevelIndex( string hash )
    {
        if ( hash == "total") {
            return -1;
        }
        else if ( Level.hashes.ContainsKey( hash ) ) {
            return Level.hashes[hash];
        }
        // Level not found
        return -2;
    }

    public static void Init( LevelRules[] levels ) {
        Level.multiplayerLevel.name = "Multiplayer";
        Level.multiplayerLevel.startRows = 4;
        Level.multiplayerLevel.letterSpawnTime = 5f;
        Level.multiplayerLevel.scoreGoal = 900000;
        Level.multiplayerLevel.timeLimit = -1;
        Level.multiplayerLevel.wordLimit = -1;
        Level.multiplayerLevel.objective = Objective.Score;

        levelRulesList = new List<LevelRules>( levels );

        // TakeWhile stops at the first level that is not flagged, so only the leading run of
        // tutorial levels counts; flagged levels later in the list do not.
        numInitialTutorials = Enumerable.Count( levelRulesList.TakeWhile( level => level.partOfInitialTutorialSequence ) );

        // numInitialTutorials must already be set here, because firstLevelIndex, which is used for
        // each stored index, is derived from it. When a hash repeats, the first level keeps the
        // entry and the later one is only logged.
        for ( int i = 0; i < levels.Length; i++ ) {
            string hash = levels[i].hash;
            if ( !Level.hashes.ContainsKey( hash ) ) {
                hashes.Add( hash, firstLevelIndex + i );
            }
            else {
                Debug.LogError( "duplicate levels: " + i + " and " + hashes[hash] );
            }
        }
    }
}
