/*
 * Waits for the answer to an invite we sent. An outside caller reports that answer: acceptance
 * joins the shared room as a friend match, and refusal returns to Idle. No timeout is set here.
 */
namespace MPStates {
	public class WaitingForResponseFromFriend : MPStateBase {
		public readonly ulong friendPublicId;

		public WaitingForResponseFromFriend(Dependencies deps, ulong friendPublicId) : base(deps) {
			this.friendPublicId = friendPublicId;
		}

		public void FriendAcceptedInvite() {
			ChangeState(new JoiningRoom(deps, MatchType.FriendMatch, friendPublicId));
		}

		public void FriendRejectedInvite() {
			Disconnect();
		}
	}
}
