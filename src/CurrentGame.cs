/*
 * Holds the state of the game in progress as statics that any script can read: the level rules,
 * score, limits, words made, gems dropped, gem use counts and a pausable clock. Assigning level
 * raises LevelChanged and then records Level.unlockedLevel. SetLevel calls Level.SetCurrent, then
 * ResetGameState, which reads the time and word limits from level. It then syncs the private gem
 * tutorial flag with HasInfiniteGems. GameEvent subclasses use paused and disabled to freeze play
 * while they run.
 */
using UnityEngine;
using System.Collections.Generic;

public class CurrentGame : MonoBehaviour
{

    /// <summary>
    /// Score, wordsLeft and timeLeft hold -1 until ResetGameState fills them in; ResetGameState
    /// never sets combo or currentLevel.
    /// </summary>
    public static int currentLevel = -1;
    /// <summary>
    /// The paused property reads and writes this clock, so pausing the game means pausing this
    /// clock.
    /// </summary>
    public static PauseableClock clock = new PauseableClock(true);
    public static bool disabled = false;

    public static int score = -1;
    public static int combo = -1;
    public static int wordsLeft = -1;
    public static float timeLeft = -1;
    public static float timeElapsed = 0;
    public static Special currentSpecial = Special.None;
    public static LetterButton currentLetter = null;
    public static bool gemNextPossible = false;
    public static bool activity = false;
    public static List<string> wordsMade = new List<string>();
    public static List<Gem.Type> gemsDropped = new List<Gem.Type>();
    public static bool multiplayer = false;
    public static bool tutorialEnabled = true;
    public static int unlockedLevelIndexOnLevelChanged = 0;
    public static string currentDrag = string.Empty;

    public struct GemUseCounters
    {
        public int jokersUsed;
        public int vowelsUsed;
        public int consonantsUsed;
        public int rowbombsUsed;
        public int wordFindersUsed;
    }
    public static GemUseCounters gemUseCounters;

    private static bool gemTutorialActive = false;

    public static bool paused
    {
        get { return clock.paused; }
        set { clock.paused = value; }
    }

    private static Level.LevelRules _rules;
    /// <summary>
    /// unlockedLevelIndexOnLevelChanged is updated only when at least one LevelChanged handler is
    /// attached, and only after the handlers have run.
    /// </summary>
    public static Level.LevelRules level
    {
        get { return _rules; }
        set
        {
            _rules = value;
            if (LevelChanged != null)
            {
                LevelChanged(_rules);
                unlockedLevelIndexOnLevelChanged = Level.unlockedLevel;
            }
        }
    }
    public delegate void LevelChangedEvent(Level.LevelRules newRules);
    public static LevelChangedEvent LevelChanged;
    public delegate void VoidEvent();
    public static VoidEvent GemTutorialStateChanged;
    public delegate void WordMadeEvent(string word);
    public static WordMadeEvent WordMade;

    /// <summary>
    /// Both the list entry and the flag are cleared again by ResetGameState.
    /// </summary>
    public static void WordAcceptedGemPossible(string word)
    {
        wordsMade.Add(word);
        gemNextPossible = true;
    }

    public static void SetLevel(int index)
    {
        Level.SetCurrent(index);
        ResetGameState();
        // The flag follows HasInfiniteGems, and the event fires only when it flips. For example,
        // moving from a normal level to a gemTutorial level turns false into true and raises
        // GemTutorialStateChanged. ResetGameState has already raised it once just before.
        if (gemTutorialActive != HasInfiniteGems())
        {
            gemTutorialActive = !gemTutorialActive;
            if (GemTutorialStateChanged != null) GemTutorialStateChanged();
        }
    }

    public static bool HasInfiniteGems()
    {
        return level != null && level.gemTutorial;
    }

    public static void SetupMultiplayer()
    {
        multiplayer = true;
        Level.SetupMultiplayer();
    }

    public static void SetupSingleplayer()
    {
        multiplayer = false;
        Level.SetupSingleplayer();
    }

    /// <summary>
    /// If level is null, timeLeft and wordsLeft keep their old values. The lists are replaced
    /// rather than cleared, so any reference held to an old list keeps its old contents.
    /// </summary>
    public static void ResetGameState()
    {
        score = 0;
        wordsMade = new List<string>();
        gemsDropped = new List<Gem.Type>();
        if (level != null)
        {
            timeLeft = level.timeLimit;
            wordsLeft = level.wordLimit;
        }
        currentSpecial = Special.None;
        gemNextPossible = false;
        timeElapsed = 0;
        tutorialEnabled = true;
        // A new GemUseCounters sets all five counters to zero.
        gemUseCounters = new GemUseCounters();
        if (GemTutorialStateChanged != null) GemTutorialStateChanged();
    }

    public static string GetSpecialDescription(Special spec)
    {
        switch (spec)
        {
            case Special.ChangeVowel: return Translate.instance.TranslateText("%gem_vowel_descr%");
            case Special.ChangeConsonant: return Translate.instance.TranslateText("%gem_consonant_descr%");
            case Special.ChangeToAsterisk: return Translate.instance.TranslateText("%gem_joker_descr%");
            case Special.RowBomb: return Translate.instance.TranslateText("%gem_rowbomb_descr%");
            case Special.FindLongestWord: return Translate.instance.TranslateText("%gem_wordfinder_descr%");

        }
        // Special.None and any other unlisted value get an empty description.
        return string.Empty;
    }
}
