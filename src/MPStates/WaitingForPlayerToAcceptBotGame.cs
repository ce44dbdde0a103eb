/*
 * Accept screen for a bot opponent. On start the recorder is reset and given the bot's name with
 * opponent id 0. Accepting generates a level and a fresh match ID and starts the bot game, while
 * rejecting restarts matchmaking, which also sets a new bot timer. No timeout is set here.
 */
using System;
using UnityEngine;
using Ralbevel;

namespace MPStates {
	public class WaitingForPlayerToAcceptBotGame : MPStateBase, WaitingToAcceptState {
		MultiplayerBotIdentity botIdentity;

		public WaitingForPlayerToAcceptBotGame(Dependencies deps, MultiplayerBotIdentity botIdentity) : base(deps) {
			this.botIdentity = botIdentity;
		}

		public string opponentName {
			get { return botIdentity.name; }
		}

		public override void Start() {
			matchInfoRecorder.Reset();
			matchInfoRecorder.SetOpponentIdAndName(0UL, botIdentity.name);
		}

		public void AcceptMatch() {
			// Passes true, whereas the host of a human match passes false.
			string level = actions.GenerateLevel(true);
			Guid matchId = Guid.NewGuid();
			ChangeState(new InBotGame(deps, matchId, botIdentity, level));
		}

		public void RejectMatch() {
			ChangeState(new Matchmaking(deps));
		}
	}
}
