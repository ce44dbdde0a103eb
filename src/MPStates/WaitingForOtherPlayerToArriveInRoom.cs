/*
 * Waits until the room holds both players, then moves to ExchangingIntroductions, passing along
 * the room's RPC set. The Deadline of 10 follows the same rule as joining: matchmade games fall
 * back to matchmaking, others to Idle.
 */
using Ralbevel;
using UnityEngine;

namespace MPStates {
	public class WaitingForOtherPlayerToArriveInRoom : MPStateBase {
		readonly MatchType matchType;
		readonly ulong opponentPublicId;

		public WaitingForOtherPlayerToArriveInRoom(Dependencies deps, MatchType matchType, ulong opponentPublicId) : base(deps) {
			this.matchType = matchType;
			this.opponentPublicId = opponentPublicId;
		}

		public override void Start() {
			Deadline deadline = new Deadline(10);
			if (matchType == MatchType.MatchmadeMatch) {
				ReturnToMatchmakingIfNotTransitionedByDeadline(deadline);
			} else {
				DisconnectIfNotTransitionedByDeadline(deadline);
			}

			// The opponent may already be present when this state starts, and then the event would
			// not fire again. Checking first covers that case, and the subscription otherwise made
			// is removed on exit.
			if (roomStateTracker.bothPlayersInRoom) {
				BothPlayersInRoom();
			} else {
				roomStateTracker.onBothPlayersInRoom += BothPlayersInRoom;
				onStateExited += () => {
					roomStateTracker.onBothPlayersInRoom -= BothPlayersInRoom;
				};
			}
		}

		void BothPlayersInRoom() {
			// The room's RPC set is handed on explicitly so that the next state can send and
			// listen on it.
			ChangeState(new ExchangingIntroductions(deps, matchType, opponentPublicId, roomStateTracker.rpcs));
		}

		// Sets the RateLimiter.DateAfterWhichEventIsAllowed on the ViewingInviteFromFriend screen to be now,
		// which prevents unnecessary delay when inviting the person you just played against to be a friend
		void ClearFriendInviteRateLimiter() {
			foreach (var friend in friends.GetFriendList()) {
				if (friend.publicId == opponentPublicId) {
					friend.ClearNotifyRateLimiter();
				}
			}
		}
	}
}
