/*
 * Shows an incoming friend invite and resolves it. Accepting first checks that both clients run
 * the same multiplayer version, then tells the friend and joins the shared room; rejecting tells
 * the friend and goes to Idle. An unanswered invite expires to Idle after a Deadline of 40.
 * FriendJoinVersionMismatch is the resting state shown on a version clash, and it returns to Idle
 * after a Deadline of 10.
 */
using Ralbevel;
using UnityEngine;

namespace MPStates {
	public class ViewingInviteFromFriend : MPStateBase, WaitingToAcceptState {
		Friends.Friend friend;
		MultiplayerVersion friendVersion;

		public ViewingInviteFromFriend(Dependencies deps, Friends.Friend friend, MultiplayerVersion friendVersion) : base(deps) {
			this.friend = friend;
			this.friendVersion = friendVersion;
		}

		public string opponentName {
			get { return friend.nickname; }
		}

		public override void Start() {
			DisconnectIfNotTransitionedByDeadline(new Deadline(40));
		}

		public void AcceptMatch() {
			// A mismatch stops before any push notification or room join, so the friend is never
			// told the invite was opened.
			if (this.friendVersion != Constants.multiplayerVersion) {
				Debug.LogWarning("Multiplayer version mismatch. Friend has " + this.friendVersion + " but we have " + Constants.multiplayerVersion);
				ChangeState(new FriendJoinVersionMismatch(deps));
			} else {
				backend.SendPushNotification(friend, Backend.PushNotificationType.OpenedYourInvite);
				// The room name is built from both ids, so it is the same room the friend joins.
				ChangeState(new JoiningRoom(deps, MatchType.FriendMatch, friend.publicId));
			}
		}

		public void RejectMatch() {
			backend.SendPushNotification(friend, Backend.PushNotificationType.RejectedYourInvite);
			Disconnect();
		}


	}

	public class FriendJoinVersionMismatch : MPStateBase {
		public FriendJoinVersionMismatch(Dependencies deps) : base(deps) {
		}

		public override void Start() {
			DisconnectIfNotTransitionedByDeadline(new Deadline(10));
		}
	}
}
