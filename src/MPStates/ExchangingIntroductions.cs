/*
 * Swaps display names with the opponent over the introduction RPC and records who we are playing.
 * It then routes the match: friend matches go straight to sharing the level, and matchmade ones go
 * to the mutual accept screen. The timeout follows the usual Deadline of 10 rule, while the
 * opponent leaving at any point goes to Idle.
 */
using UnityEngine;
using Ralbevel;

namespace MPStates {
	public class ExchangingIntroductions : MPStateBase {
		readonly MatchType matchType;
		readonly ulong opponentPublicId;
		readonly RoomStateTracker.Rpcs rpcs;

		public ExchangingIntroductions(Dependencies deps, MatchType matchType, ulong opponentPublicId, RoomStateTracker.Rpcs rpcs) : base(deps) {
			this.matchType = matchType;
			this.opponentPublicId = opponentPublicId;
			this.rpcs = rpcs;
		}

		public override void Start() {
			Deadline deadline = new Deadline(10);
			if (matchType == MatchType.MatchmadeMatch) {
				ReturnToMatchmakingIfNotTransitionedByDeadline(deadline);
			} else {
				DisconnectIfNotTransitionedByDeadline(deadline);
			}

			// Unlike the deadline, this goes to Idle for matchmade games too.
			IfOpponentHasLeftOrLeaves(this.Disconnect);

			rpcs.introduction.Send(new RoomStateTracker.Rpcs.Introduction {
				name = Player.name,
			});

			// Our name is sent first, then we listen. The listener is removed on exit, so an
			// introduction arriving later is ignored.
			ListenUntilTransitioned(rpcs.introduction, OnReceiveIntroduction);
		}

		void OnReceiveIntroduction(RoomStateTracker.Rpcs.Introduction intro) {
			string opponentPlayerName = intro.name;

			matchInfoRecorder.SetOpponentIdAndName(opponentPublicId, opponentPlayerName);

			if (matchType == MatchType.FriendMatch) {
				// Friend matches have no accept step, so the rate limiter is cleared here on the
				// way to the level.
				ClearFriendInviteRateLimiter();
				ChangeState(new SendingOrReceivingLevel(deps, matchType));
			} else {
				ChangeState(new WaitingForBothToAcceptMatchmadeMatch(deps, opponentPublicId, opponentPlayerName));
			}
		}

		// Sets the RateLimiter.DateAfterWhichEventIsAllowed on the ViewingInviteFromFriend screen to be now,
		// which prevents unnecessary delay when inviting the person you just played against to be a friend
		void ClearFriendInviteRateLimiter() {
			// Every friend entry with the opponent's id is cleared, not only the first one.
			foreach (var friend in friends.GetFriendList()) {
				if (friend.publicId == opponentPublicId) {
					friend.ClearNotifyRateLimiter();
				}
			}
		}
	}
}
