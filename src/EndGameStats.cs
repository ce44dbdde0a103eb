/*
 * Builds the lines of an end-of-game stats scroller from CurrentGame data, then adds level
 * highscores once they have loaded. UpdateStats assembles match scores, the three longest words,
 * time, letters and letters per second, plus an optional bonus line, shows them, and keeps that
 * list in statsListBeforeHighscores. For single-player non-tutorial levels it then starts
 * LoadLevelHighScores. When both score requests finish, OnLoadingComplete rebuilds the scroller
 * with highscore rows first and the kept list after them. SetVisibleBonusValue and SetMovesLeft
 * must run before UpdateStats for the bonus line to appear, and UpdateStatsLose shows only the
 * longest words.
 */
using Ralbevel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EndGameStats : MonoBehaviour
{
    /// <summary>
    /// Every object in this list is destroyed, and the list emptied, each time the component is
    /// disabled.
    /// </summary>
    private List<GameObject> gemsCreated = new List<GameObject>();

    public bool singlePlayerStatsEnabled = false;

    public EndStatsScroller statsScroller;

    /// <summary>
    /// The same list instance UpdateStats passed to the scroller; OnLoadingComplete appends it
    /// below the highscore rows, and it stays null until UpdateStats has run.
    /// </summary>
    private List<EndStatsScroller.EndStat> statsListBeforeHighscores;

    private int bonustextValue;

    private int movesLeft;

    public void SetVisibleBonusValue(int bonusValue)
    {
        bonustextValue = bonusValue;
    }

    public void SetMovesLeft(int moves)
    {
        movesLeft = moves;
    }

    /// <summary>
    /// Multiplayer rows need both CurrentGame.multiplayer and a non-null match info; with
    /// multiplayer set but no info, only the shared rows are built.
    /// </summary>
    public void UpdateStats(MultiplayerMatchInfo? multiplayerMatchInfo)
    {
        Debug.Log("updatestats");

        // put stuff in the stat scroller
        var stats = new List<EndStatsScroller.EndStat>();

        // multiplayer scores
        if (CurrentGame.multiplayer == true && multiplayerMatchInfo != null)
        {
          var m = multiplayerMatchInfo.Value;
          stats.Add(new EndStatsScroller.EndStat("%mp_yourscore%\n" + m.ourScore + "\n"));
          stats.Add(new EndStatsScroller.EndStat("%mp_opponentscore%\n" + m.opponentScore + "\n"));
        }

        // longest words played
        string stat_longest = "%game_end_longest%\n";
        // Up to three words, longest first; with no words made the array is empty and the
        // longest-words row is left out.
        var topWords = GetLongestWords(CurrentGame.wordsMade, 3);
        int letterCount = CountLetters(CurrentGame.wordsMade);
        foreach (var word in topWords)
        {
            stat_longest = stat_longest + word + "\n";
        }
        if (topWords.Length > 0)
        {
            stats.Add(new EndStatsScroller.EndStat(stat_longest));
        }

        // longest words opponent played
        if (CurrentGame.multiplayer == true && multiplayerMatchInfo != null)
        {
          var m = multiplayerMatchInfo.Value;
          string stat_longest_op = "%mp_opponents%\n";
          var topWordsOp = GetLongestWords(m.wordsOpponentPlayed, 3);
          foreach (var word in topWordsOp)
          {
              stat_longest_op = stat_longest_op + word + "\n";
          }
          // Testing the full list is the same as testing topWordsOp, since Take keeps at least one
          // word whenever any exist.
          if (m.wordsOpponentPlayed.Count > 0)
          {
              stats.Add(new EndStatsScroller.EndStat(stat_longest_op));
          }
        }

        // Elapsed seconds are truncated by the int cast before formatting, so 63.8 seconds shows
        // as 63.
        string stat_time = "%game_end_time%\n" + Translate.instance.TranslateText("%game_end_seconds%\n", new object[]
        {
                (int)CurrentGame.timeElapsed
        });
        stats.Add(new EndStatsScroller.EndStat(stat_time));

        string stat_letters = "%game_end_letters%\n" + letterCount + "\n";
        stats.Add(new EndStatsScroller.EndStat(stat_letters));

        // Float division rounded to two places, e.g. 45 letters over 30 seconds gives 1.5; zero
        // elapsed time yields Infinity or NaN rather than an exception.
        string stat_lettersps = "%game_end_lettersps%\n" + Math.Round((float)letterCount / CurrentGame.timeElapsed, 2) + "\n";
        stats.Add(new EndStatsScroller.EndStat(stat_lettersps));

        // don't show this in multiplayer since there's no bonus
        if (!CurrentGame.multiplayer && bonustextValue > 0 && movesLeft > 0)
        {
            string stat_bonus = "%game_end_bonus%:\n" + bonustextValue + "\n";
            stats.Add(new EndStatsScroller.EndStat(stat_bonus));
        }

        // In single player with singlePlayerStatsEnabled off, the scroller is reset to an empty
        // list, though highscore rows can still be added later.
        if (CurrentGame.multiplayer != true && singlePlayerStatsEnabled != true)
        {
            stats.Clear();
        }

        statsScroller.Reset(stats);

        this.statsScroller.gameObject.GetComponent<StatsFadeHandler>().AddChildrenToList();

        statsListBeforeHighscores = stats;

        // async; does NOT wait to update
        if (CurrentGame.multiplayer != true && !CurrentGame.level.tutorial)
        {
            // Returns at once; the highscore rows replace the scroller content whenever both
            // requests complete, or never if they fail.
            LoadLevelHighScores();
        }

    }

    private void LoadLevelHighScores()
    {
        // Global and friend scores are requested together, each with its own 5-second Deadline.
        var globalHighScoresTask = HighscoreService.instance.GetHighScoresForLevel(CurrentGame.currentLevel, false, new Deadline(5f));
        var friendsHighScoresTask = HighscoreService.instance.GetFriendScoresForLevel(CurrentGame.currentLevel, new Deadline(5f));
        // The success callback runs only after both tasks are done, which is why
        // GetValueAssumingReady can be used on each.
        Ralbevel.CoroutineTask.AwaitAll(globalHighScoresTask, friendsHighScoresTask).WhenComplete((it) =>
        {
            OnLoadingComplete(globalHighScoresTask.GetValueAssumingReady(), friendsHighScoresTask.GetValueAssumingReady());
        }, OnLoadingFailed);
    }

    private void OnLoadingComplete(HighscoreService.ScoreEntry[] highScores, HighscoreService.ScoreEntry[] friendScores)
    {
        var stats = new List<EndStatsScroller.EndStat>();
        // The loop stops at the first entry ranked above 3, so it relies on entries arriving in
        // rank order; rank 2 selects the key "%chapters_scoreworld_2%" with score and username as
        // arguments.
        foreach (var score in highScores)
        {
            if (score.scoreRank > 3)
            {
                break;
            }
            stats.Add(new EndStatsScroller.EndStat(
                Translate.instance.TranslateText("%chapters_scoreworld_" + score.scoreRank + "%", new object[] {
                    score.score, score.username,
                }).ToUpper(), true
            ));
        }

        if (friendScores.Length > 0)
        {
            // Blank spacer row, added only when there are friend scores to follow it.
            stats.Add(new EndStatsScroller.EndStat("", true));
            foreach (var score in friendScores)
            {
                if (score.scoreRank > 3)
                {
                    break;
                }
                stats.Add(new EndStatsScroller.EndStat(
                    Translate.instance.TranslateText("%chapters_scorefriend_" + score.scoreRank + "%", new object[] {
                        score.score, score.username,
                    }).ToUpper(), true
                ));
            }
        }

        // Blank spacer between the highscore rows and the stats kept from UpdateStats.
        stats.Add(new EndStatsScroller.EndStat(""));

        stats.AddRange(statsListBeforeHighscores);

        // The scroller is reset again here, but AddChildrenToList is not called again.
        statsScroller.Reset(stats);
    }

    private void OnLoadingFailed(Exception exception)
    {
        // On failure only a warning is logged and the scroller keeps the stats from UpdateStats.
        Debug.LogWarning("Loading scores for EndGameStats failed: " + exception);
    }


    /// <summary>
    /// OrderBy is stable, so words of equal length keep their played order: ["cat","house","tree"]
    /// with 2 gives ["house","tree"]; the input list is not reordered.
    /// </summary>
    string[] GetLongestWords(List<string> allWords, int atMostHowMany)
    {
        var words = allWords
            .OrderBy(word => -word.Length)
            .Take(atMostHowMany);
        return words.ToArray();
    }

    /// <summary>
    /// Sum of word lengths, e.g. "cat" and "tree" give 7; an empty list gives 0.
    /// </summary>
    int CountLetters(List<string> words)
    {
        int letterCount = 0;
        foreach (var word in words)
        {
            letterCount += word.Length;
        }
        return letterCount;
    }

    void OnDisable()
    {
        foreach (GameObject gem in gemsCreated)
        {
            Destroy(gem);
        }
        gemsCreated.Clear();
    }

    /// <summary>
    /// Unlike UpdateStats this sorts CurrentGame.wordsMade in place, longest first, so the shared
    /// list stays reordered; it builds no time or letter rows, loads no highscores, and leaves
    /// statsListBeforeHighscores unchanged.
    /// </summary>
    public void UpdateStatsLose()
    {
        Debug.Log("updatestatslose");

        var stats = new List<EndStatsScroller.EndStat>();

        //put stuff in the stat scroller
        CurrentGame.wordsMade.Sort((a, b) => b.Length.CompareTo(a.Length));
        var wordsMade = CurrentGame.wordsMade;
        string stat_longest = "%game_end_longest%\n";

        int howMany = 3;
        // The loop walks every word but appends only the first three after sorting.
        foreach (var w in wordsMade)
        {
            if (howMany > 0)
            {
                stat_longest = stat_longest + w + "\n";
                howMany--;
            }
        }

        // Leading blank row, added even when no words were made, so the scroller is never reset
        // empty.
        stats.Add(new EndStatsScroller.EndStat(""));

        if (wordsMade.Count >= 1)
        {
            stats.Add(new EndStatsScroller.EndStat(stat_longest));
        }

        statsScroller.Reset(stats);

        this.statsScroller.gameObject.GetComponent<StatsFadeHandler>().AddChildrenToList();
    }
}
