/*
 * Final reporting step after a game. The abstract base runs ReportToBackend from its sealed Start.
 * The human-game version sends the match ID, host flag, outcome and an opponent-left flag to the
 * server, stores the rank derived from the returned rank score, and moves on to exchanging stats.
 * A failed report goes to Idle, and a success that arrives after the state was left is only
 * logged.
 */
using System;
using UnityEngine;
using Ralbevel;

namespace MPStates {
	public abstract class ReportResultToBackend : MPStateBase, OutcomeBecameAvailable {
		public ReportResultToBackend(Dependencies deps) : base(deps) {}

		public sealed override void Start() {
			ReportToBackend();
		}

		protected abstract void ReportToBackend();
	}

	public class ReportResultToBackendAfterHumanGame : ReportResultToBackend {
		/// <summary>
		/// Carried through unchanged to ExchangingStatsAfterHumanGame.
		/// </summary>
		readonly MatchType matchType;

		public ReportResultToBackendAfterHumanGame(Dependencies deps, MatchType matchType) : base(deps) {
			this.matchType = matchType;
		}

		protected override void ReportToBackend() {
			var info = matchInfoRecorder.matchInfo;
			var deadline = new Ralbevel.Deadline(6);
			// True whenever the opponent is no longer in the room, for example after they left
			// mid-game.
			var opponentLeft = !roomStateTracker.bothPlayersInRoom;
			backend.ReportHumanMatchEnd(info.matchId, roomStateTracker.weWereFirstInTheRoom, info.outcome, opponentLeft, deadline).WhenComplete(
				(Backend.MatchReportResult result) => {
					if (!stateHasBeenExited) {
						// Our rank is taken from the new rank score the backend returns, not
						// computed locally.
						matchInfoRecorder.SetOurRank(RankManager.GetRankFromScore(result.ourNewRankScore));
						ChangeState(new ExchangingStatsAfterHumanGame(deps, matchType));
					} else {
						Debug.LogWarning("State exited before finished reporting match end state to backend");
					}
				},
				(Exception e) => {
					Debug.LogWarning("Failed to report match state to backend: " + e);
					if (!stateHasBeenExited) {
						Disconnect();
					}
				}
			);
		}
	}
}
