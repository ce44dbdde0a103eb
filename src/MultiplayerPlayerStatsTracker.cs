/*
 * Keeps a win streak in PlayerPrefs so it persists across sessions. When a subscribed Multiplayer
 * reports that a game has ended, it updates games played, games won and the longest streak in each
 * stats object that PlayerStatsFacade.ForEachGameStats passes in.
 */
using UnityEngine;

public class MultiplayerPlayerStatsTracker {
    public MultiplayerPlayerStatsTracker() {
    }

    private int consecutiveWins {
        get { return PlayerPrefs.GetInt(PrefKeys.consecutiveWins, 0); }
        set { PlayerPrefs.SetInt(PrefKeys.consecutiveWins, value); }
    }

    public void ListenTo(Multiplayer multiplayer) {
        multiplayer.onGameEnded += GameEnded;
    }

    private void GameEnded(MultiplayerMatchInfo.Outcome outcome) {

        // Any outcome other than a win, including a draw, resets the streak to 0.
        if(  outcome == MultiplayerMatchInfo.Outcome.WeWon ) {
            consecutiveWins++;
        }
        else {
            consecutiveWins = 0;
        }

        PlayerStatsFacade.instance.ForEachGameStats((PlayerStats stats) => {
            stats.multiplayerGamesPlayed.Increment();
            if( outcome == MultiplayerMatchInfo.Outcome.WeWon ) {
                stats.multiplayerGamesWon.Increment();
                // The streak has already been updated above, so a stored best of 3 followed by a
                // fourth straight win raises it to 4.
                if( stats.longestMultiplayerWinStreak.value < this.consecutiveWins ) {
                    stats.longestMultiplayerWinStreak.SetValue(consecutiveWins);
                }
            }
        });
    }

    private static class PrefKeys {
        public const string consecutiveWins = "consecutiveMultiplayerWins";
    }
}
