/*
 * Builds up the details of the current match, and of a series of matches against one opponent, in
 * a single MultiplayerMatchInfo that callers read through matchInfo. Reset replaces the whole
 * record. ResetBeforeMatch clears only the per-match fields, so opponent identity, ranks and
 * victory tallies carry across rematches. Each remaining setter overwrites one field as the match
 * proceeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerMatchInfoRecorder {
    private MultiplayerMatchInfo matchInfo_;

    public MultiplayerMatchInfoRecorder() {
        Reset();
    }

    public MultiplayerMatchInfo matchInfo => matchInfo_;

    /// <summary>
    /// Creates a new object with new word lists, so lists taken from an earlier record keep their
    /// contents.
    /// </summary>
    public void Reset() {
        matchInfo_ = new MultiplayerMatchInfo {
            opponentPublicId            = 0,
            opponentName                = string.Empty,
            outcome                     = MultiplayerMatchInfo.Outcome.Draw,
            matchId                     = Guid.Empty,
            opponentRank                = RankManager.numRanks,
            ourRank                     = RankManager.numRanks,
            wordsWePlayed               = new List<string>(),
            wordsOpponentPlayed         = new List<string>()
        };
    }

    /// <summary>
    /// The word lists are cleared in place rather than replaced, so any reference to them held
    /// elsewhere is emptied too. Victory counters, opponent fields and ranks are left as they were.
    /// </summary>
    public void ResetBeforeMatch(Guid newMatchId) {
        matchInfo_.outcome                     = MultiplayerMatchInfo.Outcome.Draw;
        matchInfo_.opponentDisconnectedMidGame = false;
        matchInfo_.gameDuration                = 0;
        matchInfo_.ourScore                    = 0;
        matchInfo_.matchId                     = newMatchId;
        matchInfo_.opponentScore               = 0;
        matchInfo_.wordsWePlayed.Clear();
        matchInfo_.wordsOpponentPlayed.Clear();
    }

    public void SetOpponentIdAndName(ulong opponentPublicId, string opponentName) {
        matchInfo_.opponentPublicId = opponentPublicId;
        matchInfo_.opponentName = opponentName;
    }

    public void SetFriendMatch() {
        matchInfo_.isFriendMatch = true;
    }

    public void AddWordPlayedByUs(string word, int ourNewScore) {
        matchInfo_.wordsWePlayed.Add(word);
        matchInfo_.ourScore = ourNewScore;
    }

    public void AddWordPlayedByOpponent(string word) {
        matchInfo_.wordsOpponentPlayed.Add(word);
    }

    public void SetGameDuration(float gameDuration) {
        matchInfo_.gameDuration = gameDuration;
    }

    /// <summary>
    /// A draw changes neither counter. Because ResetBeforeMatch keeps the counters, the outcomes
    /// win, win, loss give ourVictories 2 and opponentVictories 1 until Reset runs.
    /// </summary>
    public void SetOutcomeAndIncrementVictoryCounter(MultiplayerMatchInfo.Outcome outcome, bool opponentDisconnectedMidGame, CurrentGame.GemUseCounters ourGemUses) {
        matchInfo_.outcome = outcome;
        matchInfo_.opponentDisconnectedMidGame = opponentDisconnectedMidGame;
        if( outcome == MultiplayerMatchInfo.Outcome.WeWon ) { matchInfo_.ourVictories++; }
        else if( outcome == MultiplayerMatchInfo.Outcome.TheyWon ) { matchInfo_.opponentVictories++; }
        matchInfo_.ourGemUses = ourGemUses;
    }

    public void SetOurRank(int rank) {
        matchInfo_.ourRank = rank;
    }

    public void SetMatchId(Guid matchId) {
        matchInfo_.matchId = matchId;
    }

    public void SetOpponentScore(int score) {
        matchInfo_.opponentScore = score;
    }

    public void SetOpponentRank(int rank) {
        matchInfo_.opponentRank = rank;
    }
}
