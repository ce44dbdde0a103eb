/*
 * Plays a live match against a human over the room's RPCs. Local block placements and removals are
 * queued and sent in batches every half second by a coroutine, while words and scores go out at
 * once. Incoming RPCs update the opponent's board, words and score in both the recorder and the
 * game. The match ends when either player loses or the opponent leaves, and each path records the
 * outcome before moving to ReportResultToBackendAfterHumanGame. Listeners are detached on exit,
 * and the coroutine stops at its next check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ralbevel;

namespace MPStates {
	public class InHumanGame : InGame {
		const float blockSyncIntervalSeconds = 0.5f;

		/// <summary>
		/// Holds the block changes made since the last send, and is replaced with a new list after
		/// each batch.
		/// </summary>
		List<RoomStateTracker.Rpcs.BlockChange> unsentBlockChanges = new List<RoomStateTracker.Rpcs.BlockChange>();

		public InHumanGame(Dependencies deps, Guid matchId, MatchType matchType) : base(deps, matchId, matchType) {}

		protected override void StartInGame() {
			// Runs on the shared CoroutineRunner, so it stops itself by checking
			// stateHasBeenExited.
			CoroutineRunner.instance.StartCoroutine(SendBlocksAndScoreCoroutine());

			ListenUntilTransitioned(roomStateTracker.rpcs.boardChanges, SyncBoardCalledByOpponent);
			ListenUntilTransitioned(roomStateTracker.rpcs.wordMade, OpponentMadeWord);
			ListenUntilTransitioned(roomStateTracker.rpcs.scoreChanged, OpponentScoreChanged);
			ListenUntilTransitioned(roomStateTracker.rpcs.gameLost, _ => OpponentLostGame());
			IfOpponentHasLeftOrLeaves(OpponentLeft);
		}

		public IEnumerator SendBlocksAndScoreCoroutine() {
			while (!stateHasBeenExited) {
				// Real-time wait, so it is unaffected by Unity's time scale.
				yield return new WaitForSecondsRealtime(blockSyncIntervalSeconds);
				// Rechecked after waiting, because the state may have exited during the wait.
				if (!stateHasBeenExited) {
					SendPendingBlockChanges();
				}
			}
		}

		public override void LocalPlayerMadeWord(string word, int newScore) {
			matchInfoRecorder.AddWordPlayedByUs(word, newScore);
			// Word and score go as two separate RPCs. The receiver drops letters for the word and
			// stores the score in its recorder.
			roomStateTracker.rpcs.wordMade.Send(new RoomStateTracker.Rpcs.WordMade {
				word = word,
			});
			roomStateTracker.rpcs.scoreChanged.Send(new RoomStateTracker.Rpcs.ScoreChanged {
				newScore = newScore,
			});
		}

		public override void LocalPlayerBlockAdded(int x, int y) {
			// Coordinates are narrowed to short for the message.
			unsentBlockChanges.Add(new RoomStateTracker.Rpcs.BlockChange {
				isAddition = true,
				x = (short)x,
				y = (short)y,
			});
		}

		public override void LocalPlayerBlockRemoved(int x, int y) {
			unsentBlockChanges.Add(new RoomStateTracker.Rpcs.BlockChange {
				isAddition = false,
				x = (short)x,
				y = (short)y,
			});
		}

		void SendPendingBlockChanges() {
			// Intervals with no changes send nothing. For example, adding and then removing (3,4)
			// within one interval sends both changes in one batch, in that order.
			if (unsentBlockChanges.Count > 0) {
				roomStateTracker.rpcs.boardChanges.Send(new RoomStateTracker.Rpcs.BoardChanges {
					blockChanges = unsentBlockChanges.ToArray(),
				});
				unsentBlockChanges = new List<RoomStateTracker.Rpcs.BlockChange>();
			}
		}

		void SyncBoardCalledByOpponent(RoomStateTracker.Rpcs.BoardChanges boardChanges) {
			// Changes are applied in the order they were sent, so an add followed by a remove at
			// the same cell ends with the block removed.
			foreach (var change in boardChanges.blockChanges) {
				if (change.isAddition) {
					actions.AddOpponentBlock(change.x, change.y);
				} else {
					actions.RemoveOpponentBlock(change.x, change.y);
				}
			}
		}

		void OpponentMadeWord(RoomStateTracker.Rpcs.WordMade msg) {
			matchInfoRecorder.AddWordPlayedByOpponent(msg.word);
			actions.DropLettersForWordMadeByOpponent(msg.word);
		}

		void OpponentScoreChanged(RoomStateTracker.Rpcs.ScoreChanged msg) {
			matchInfoRecorder.SetOpponentScore(msg.newScore);
		}

		void OpponentLostGame() {
			// The opponent sends gameLost from its LocalPlayerLost, so we record a win, with false
			// as the flag.
			matchInfoRecorder.SetOutcomeAndIncrementVictoryCounter(MultiplayerMatchInfo.Outcome.WeWon, false, this.ourGemUses);
			ChangeState(new ReportResultToBackendAfterHumanGame(deps, matchType));
		}

		void OpponentLeft() {
			// An opponent leaving a matchmade game counts as our win, and leaving a friend match
			// counts as a draw; both pass true as the flag.
			if (matchType == MatchType.MatchmadeMatch) {
				matchInfoRecorder.SetOutcomeAndIncrementVictoryCounter(MultiplayerMatchInfo.Outcome.WeWon, true, this.ourGemUses);
			} else {
				matchInfoRecorder.SetOutcomeAndIncrementVictoryCounter(MultiplayerMatchInfo.Outcome.Draw, true, this.ourGemUses);
			}

			ChangeState(new ReportResultToBackendAfterHumanGame(deps, matchType));
		}

		public override void LocalPlayerLost() {
			matchInfoRecorder.SetOutcomeAndIncrementVictoryCounter(MultiplayerMatchInfo.Outcome.TheyWon, false, this.ourGemUses);
			// The outcome is recorded first, then the opponent is told, and its OpponentLostGame
			// records its own win.
			roomStateTracker.rpcs.gameLost.Send(Unit.instance);
			ChangeState(new ReportResultToBackendAfterHumanGame(deps, matchType));
		}
	}
}
