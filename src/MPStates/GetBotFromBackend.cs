/*
 * Fetches a bot opponent's identity from the server under a Deadline of 7. Success leads to the
 * bot accept screen and failure to the matchmaking-failed screen. Either result is dropped if the
 * state was left in the meantime, though a failure is still logged.
 */
using System;
using UnityEngine;
using Ralbevel;

namespace MPStates {
	public class GetBotFromBackend : MPStateBase {
		public GetBotFromBackend(Dependencies deps) : base(deps) {}

		public override void Start() {
			MultiplayerBotIdentity.GetFromBackend(new Deadline(7)).WhenComplete(
				(MultiplayerBotIdentity botIdentity) => {
					if (!stateHasBeenExited) {
						ChangeState(new WaitingForPlayerToAcceptBotGame(deps, botIdentity));
					}
				},
				(Exception e) => {
					Debug.LogWarning("Failed to get multiplayer bot from server: " + e);
					if (!stateHasBeenExited) {
						ChangeState(new MatchmakingFailed(deps));
					}
				}
			);
		}
	}
}
