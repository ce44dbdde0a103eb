/*
 * Resting state with no multiplayer activity. Starting it drops any room and lobby membership, and
 * BeginMatchmaking leaves for skill-based search.
 */
namespace MPStates {
	public class Idle : MPStateBase {
		public Idle(Dependencies deps) : base(deps) {}

		public override void Start() {
			roomStateTracker.Disconnect();
			lobby.LeaveLobby();
		}

		public void BeginMatchmaking() {
			ChangeState(new Matchmaking(deps));
		}
	}
}
