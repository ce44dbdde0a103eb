/*
 * Reports a finished bot match to the backend, then moves to ViewingBotGameResults with our rank
 * recomputed from the returned rank score. A failed report disconnects instead. Both callbacks
 * check stateHasBeenExited because the reply can arrive after this state has already been left.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MPStates
{
	public class ReportResultToBackendAfterBotGame : ReportResultToBackend
	{
		MultiplayerBotIdentity botIdentity;
		
		public ReportResultToBackendAfterBotGame(Dependencies deps, MultiplayerBotIdentity botIdentity) : base(deps)
		{
			this.botIdentity = botIdentity;
		}
		
		protected override void ReportToBackend()
		{
			var match = matchInfoRecorder.matchInfo;
			var timeout = new Ralbevel.Deadline(6);

			// Seen from our side, TheyWon means the bot won.
			bool botWon = match.outcome == MultiplayerMatchInfo.Outcome.TheyWon;
			int wordCount = match.wordsWePlayed.Count;
			int letterCount = CountLetters(match.wordsWePlayed);
			float gameDuration = match.gameDuration;
			
			backend.ReportBotGame(Player.id, botWon, wordCount, letterCount, gameDuration, botIdentity.id, timeout).WhenComplete(
				(result) =>
				{
					if (!stateHasBeenExited)
					{
						matchInfoRecorder.SetOurRank(RankManager.GetRankFromScore(result.playerRankScore));
						ChangeState(new ViewingBotGameResults(deps, botIdentity));
					}
				},
				(e) =>
				{
					Debug.LogWarning("Failed to report bot game to backend: " + e);
					if (!stateHasBeenExited)
						Disconnect();
				}
			);
		}

		/// <summary>
		/// Sums the word lengths: CAT and DOGS give 7, and an empty list gives 0.
		/// </summary>
		int CountLetters(List<string> words)
		{
			int letterCount = 0;
			foreach (string w in words)
				letterCount += w.Length;
			return letterCount;
		}
	}
}
