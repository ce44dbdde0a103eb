/*
 * Joins the room named after both players, then moves on to wait for the opponent there. The join
 * is async, and its result is ignored if the state has already been left. That includes the
 * Deadline of 10, which sends matchmade games back to matchmaking and other games to Idle. A
 * failed join always goes to Idle.
 */
using System;
using Ralbevel;
using UnityEngine;

namespace MPStates {
	public class JoiningRoom : MPStateBase {
		readonly MatchType matchType;
		readonly ulong opponentPublicId;
		readonly string roomName;

		public JoiningRoom(Dependencies deps, MatchType matchType, ulong opponentPublicId) : base(deps) {
			this.matchType = matchType;
			this.opponentPublicId = opponentPublicId;
			this.roomName = GetRoomName(Player.publicId, opponentPublicId);
		}

		/// <summary>
		/// Orders the ids so that both clients build the same name. For example, players 42 and 7
		/// both get "7_vs_42".
		/// </summary>
		static string GetRoomName(ulong player1PublicId, ulong player2PublicId) {
			if (player1PublicId > player2PublicId) {
				Swap(ref player1PublicId, ref player2PublicId);
			}
			return player1PublicId + "_vs_" + player2PublicId;
		}

		static void Swap<T>(ref T a, ref T b) {
			T tmp = a;
			a = b;
			b = tmp;
		}

		public override void Start() {
			// Clears data from any previous match before this one starts being recorded.
			matchInfoRecorder.Reset();

			Deadline deadline = new Deadline(10);
			if (matchType == MatchType.MatchmadeMatch) {
				ReturnToMatchmakingIfNotTransitionedByDeadline(deadline);
			} else {
				DisconnectIfNotTransitionedByDeadline(deadline);
			}

			roomStateTracker.JoinRoom(roomName).WhenComplete(() => {
				if (!stateHasBeenExited) {
					ChangeState(new WaitingForOtherPlayerToArriveInRoom(deps, matchType, opponentPublicId));
				}
			}, (Exception exception) => {
				if (!stateHasBeenExited) {
					Debug.LogWarning("Failed to join room: " + exception);
					Disconnect();
				}
			});
		}
	}
}
