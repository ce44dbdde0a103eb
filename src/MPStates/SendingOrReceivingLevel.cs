/*
 * Puts both clients on the same level and match ID. The player who entered the room first acts as
 * host: it makes a new match ID, generates the level, sends both in one setLevel RPC and starts
 * the game at once. The other player waits for that RPC, parses the ID and loads the received
 * level. Each side reports the match start to the backend without waiting, then enters InHumanGame
 * with the same match ID.
 */
using System;
using UnityEngine;

namespace MPStates {
	public class SendingOrReceivingLevel : MPStateBase {
		readonly MatchType matchType;

		public SendingOrReceivingLevel(Dependencies deps, MatchType matchType) : base(deps) {
			this.matchType = matchType;
		}

		public override void Start() {
			Ralbevel.Deadline deadline = new Ralbevel.Deadline(10);
			if (matchType == MatchType.MatchmadeMatch) {
				ReturnToMatchmakingIfNotTransitionedByDeadline(deadline);
			} else {
				DisconnectIfNotTransitionedByDeadline(deadline);
			}

			// Only the host generates a level, so there is exactly one level per match.
			if (roomStateTracker.weWereFirstInTheRoom) {
				Guid matchId = Guid.NewGuid();
				Debug.Log("We are the host. Chose matchid=" + matchId);

				matchInfoRecorder.SetMatchId(matchId);

				var levelInfo = new RoomStateTracker.Rpcs.LevelInfo {
					levelData = actions.GenerateLevel(false),
					matchId = matchId.ToString(),
				};
				roomStateTracker.rpcs.setLevel.Send(levelInfo);
				// The host starts right after sending, without waiting for the guest to confirm
				// receipt.
				ReportMatchStartAsync(matchId);

				ChangeState(new InHumanGame(deps, matchId, matchType));
			} else {
				ListenUntilTransitioned(roomStateTracker.rpcs.setLevel, SetLevelCalledByOpponent);
			}
		}

		void SetLevelCalledByOpponent(RoomStateTracker.Rpcs.LevelInfo levelInfo) {
			if (!roomStateTracker.weWereFirstInTheRoom) {
				Guid matchId;

				try {
					// A malformed ID string makes the Guid constructor throw, which ends the match
					// by going to Idle.
					matchId = new Guid(levelInfo.matchId);
				} catch (Exception e) {
					Debug.LogWarning("Failed to parse match ID: " + e);
					Disconnect();
					return;
				}

				Debug.Log("We are the guest. Got matchid=" + matchId);

				matchInfoRecorder.SetMatchId(matchId);

				actions.ReceiveLevel(levelInfo.levelData);
				ReportMatchStartAsync(matchId);

				ChangeState(new InHumanGame(deps, matchId, matchType));
			} else {
				// A host is not expected to receive a level, so receiving one disconnects.
				Debug.LogWarning("Received unexpected SetLevel RPC");
				Disconnect();
			}
		}

		void ReportMatchStartAsync(Guid matchId) {
			var deadline = new Ralbevel.Deadline(10);
			// The returned task is not awaited, and only failure is handled, by logging, so the
			// match goes ahead whatever the backend answers.
			backend.ReportHumanMatchStart(matchId, roomStateTracker.weWereFirstInTheRoom, matchInfoRecorder.matchInfo.isFriendMatch, deadline)
				.WhenFailed(e => {
					Debug.LogWarning("Failed to report match start: " + e);
				});
		}
	}
}
