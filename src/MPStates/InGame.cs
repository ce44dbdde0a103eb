/*
 * Common base for live games against a human or a bot. Its sealed Start prepares the recorder for
 * this match ID, marks friend matches, and arranges for the game duration to be recorded on exit,
 * then hands off to the subclass's StartInGame. Subclasses must handle the four abstract methods,
 * which carry the local player's moves.
 */
using System;
using UnityEngine;
using Ralbevel;

namespace MPStates {
	public abstract class InGame : MPStateBase {
		readonly Guid matchId;
		public readonly MatchType matchType;
		
		float gameStartTime;

		public InGame(Dependencies deps, Guid matchId, MatchType matchType) : base(deps) {
			this.matchId = matchId;
			this.matchType = matchType;
		}

		public sealed override void Start() {
			matchInfoRecorder.ResetBeforeMatch(matchId);
			if (matchType == MatchType.FriendMatch) {
				matchInfoRecorder.SetFriendMatch();
			}

			// Time.time is scaled game time, so stretches with a time scale of zero add nothing to
			// the duration.
			gameStartTime = Time.time;
			onStateExited += () => {
				matchInfoRecorder.SetGameDuration(Time.time - gameStartTime);
			};

			StartInGame();
		}

		protected abstract void StartInGame();

		public abstract void LocalPlayerMadeWord(string word, int newScore);
		public abstract void LocalPlayerBlockAdded(int x, int y);
		public abstract void LocalPlayerBlockRemoved(int x, int y);
		public abstract void LocalPlayerLost();

		/// <summary>
		/// Read from the global CurrentGame at the moment an outcome is recorded.
		/// </summary>
		protected CurrentGame.GemUseCounters ourGemUses {
			get { return CurrentGame.gemUseCounters; }
		}
	}
}
