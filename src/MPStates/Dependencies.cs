/*
 * Bundle of the seven services every multiplayer state uses. It is built once and handed from each
 * state to the next, so the room connection, lobby, match recorder and blacklist keep their data
 * across transitions.
 */
namespace MPStates {
	public class Dependencies {
		public readonly Actions actions;
		public readonly MultiplayerMatchInfoRecorder matchInfoRecorder;
		public readonly RoomStateTracker roomStateTracker;
		public readonly LobbyStatusMaintainer lobby;
		public readonly Backend backend;
		public readonly MatchmakingBlacklist matchmakingBlacklist;
		public readonly Friends friends;

		public Dependencies(
			Actions actions,
			MultiplayerMatchInfoRecorder matchInfoRecorder,
			RoomStateTracker roomStateTracker,
			LobbyStatusMaintainer lobby,
			Backend backend,
			MatchmakingBlacklist matchmakingBlacklist,
			Friends friends
		) {
			this.actions = actions;
			this.matchInfoRecorder = matchInfoRecorder;
			this.roomStateTracker = roomStateTracker;
			this.lobby = lobby;
			this.backend = backend;
			this.matchmakingBlacklist = matchmakingBlacklist;
			this.friends = friends;
		}
	}
}
