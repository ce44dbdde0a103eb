/*
 * Searches the lobby for a skill-matched opponent by polling with a range that widens each time,
 * and falls back to a bot game once a random deadline between 10 and 15 passes. Update drives a
 * chain of async queries held in lastMatchmakingQuery. Nothing happens while a query is in flight,
 * and each completed query either yields an opponent, which leads to JoiningRoom, or starts the
 * next, wider query. Lobby membership lasts exactly as long as this state.
 */
using System;
using Ralbevel;
using UnityEngine;

namespace MPStates {
	public class Matchmaking : MPStateBase {
		const float minTimeBetweenPolls = 1.2f; // seconds
		/// <summary>
		/// Added before each query, and the range starts at 0, so queries use ±25, then ±50, then
		/// ±75, and so on.
		/// </summary>
		const int maxSkillDifferenceIncrement = 25;
		const float minTimeUntilBotMatch = 10f;
		const float maxTimeUntilBotMatch = 15f;

		double lastQueryStartTime;
		int maxSkillDifference;
		Deadline timeToStartBotMatch;
		/// <summary>
		/// Begins as an already completed null result, so the first Update goes straight to the
		/// branch that issues the first query.
		/// </summary>
		CoroutineTask<ulong?> lastMatchmakingQuery = CoroutineTask.FromResult<ulong?>(null);

		public Matchmaking(Dependencies deps) : base(deps) {
			// Picked once per Matchmaking instance, so every return to matchmaking restarts the
			// bot timer.
			timeToStartBotMatch = new Deadline(UnityEngine.Random.Range(minTimeUntilBotMatch, maxTimeUntilBotMatch));
		}

		public override void Start() {
			// Clears any room left over from an abandoned match before joining the lobby.
			roomStateTracker.Disconnect();
			lobby.JoinLobbyInMatchmakingState();
			onStateExited += lobby.LeaveLobby;
		}

		public override void Update() {
			if (!lastMatchmakingQuery.hasCompleted) {
				return;
			}

			// Checked only between queries, so the switch to a bot waits for the in-flight query
			// to finish. Any success at that point, even one that found an opponent, leads to a
			// bot game.
			if (timeToStartBotMatch.hasPassed) {
				if (lastMatchmakingQuery.hasSucceeded) {
					ChangeState(new GetBotFromBackend(deps));
				} else if (lastMatchmakingQuery.hasFailed) {
					Debug.LogWarning("Matchmaking failed: " + lastMatchmakingQuery.GetExceptionAssumingFailed());
					ChangeState(new MatchmakingFailed(deps));
				}
			} else {
				if (lastMatchmakingQuery.hasSucceeded && lastMatchmakingQuery.GetValueAssumingReady().HasValue) {
					ulong opponentPublicId = lastMatchmakingQuery.GetValueAssumingReady().Value;
					Debug.Log("Found match with player whose publicId=" + opponentPublicId);
					ChangeState(new JoiningRoom(deps, MatchType.MatchmadeMatch, opponentPublicId));
				} else if (lastMatchmakingQuery.hasCompleted) {
					if (lastMatchmakingQuery.hasFailed) {
						Debug.LogWarning("FindSkillBasedMatch request failed: " + lastMatchmakingQuery.GetExceptionAssumingFailed());
					}
					maxSkillDifference += maxSkillDifferenceIncrement;

					// Ensure a minimum delay between querying for matchmaking opponents
					double lastQueryMustHaveStartedAnyLaterThan = lastQueryStartTime + minTimeBetweenPolls;
					lastMatchmakingQuery = CoroutineTask.RealTimeWaitUntil(lastQueryMustHaveStartedAnyLaterThan)
						.TransformAsync(() => {
							// If the state exits during the wait, no lobby query is sent and the
							// chain ends with a null result.
							if (stateHasBeenExited) {
								return CoroutineTask.FromResult<ulong?>(null);
							} else {
								lastQueryStartTime = TimeUtils.GetCurrentUnixTimestampSeconds();
								Debug.Log("Matchmaking with skill range +/-" + maxSkillDifference);
								return lobby.FindSkillBasedMatch(maxSkillDifference, matchmakingBlacklist.GetBlacklistedOpponentPublicIds());
							}
						});
				}
			}
		}
	}
}
