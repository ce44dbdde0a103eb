using System;
using System.Collections.Generic;

// What is known of one multiplayer match: the opponent, the outcome, the words and scores, and
// the victories counted over the rematches against the same opponent.
public struct MultiplayerMatchInfo {
    public enum Outcome {
        WeWon,
        TheyWon,
        Draw
    }

    public ulong opponentPublicId;
    public string opponentName;
    public Outcome outcome;
    public Guid matchId;
    public int opponentRank;
    public int ourRank;
    public List<string> wordsWePlayed;
    public List<string> wordsOpponentPlayed;
    public bool opponentDisconnectedMidGame;
    public bool isFriendMatch;
    public float gameDuration;
    public int ourScore;
    public int opponentScore;
    public int ourVictories;
    public int opponentVictories;
    public CurrentGame.GemUseCounters ourGemUses;
}
