/*
 * Accept screen for a matchmade opponent. The game moves on to sharing the level only once both
 * sides have accepted, in either order, with weAccepted and theyAccepted tracking each side. Our
 * acceptance carries our local rank, and the opponent's carries theirs. Rejecting, the opponent
 * leaving, or the Deadline of 10 all send us back to matchmaking. The first two also blacklist the
 * opponent, and Matchmaking passes that blacklist to every lobby query.
 */
using UnityEngine;
using Ralbevel;

namespace MPStates {
	public class WaitingForBothToAcceptMatchmadeMatch : MPStateBase, WaitingToAcceptState {
		readonly ulong opponentPublicId;
		bool weAccepted;
		bool theyAccepted;

		public WaitingForBothToAcceptMatchmadeMatch(Dependencies deps, ulong opponentPublicId, string opponentName) : base(deps) {
			this.opponentPublicId = opponentPublicId;
			this.opponentName = opponentName;
		}

		public string opponentName { get; private set; }

		public override void Start() {
			ReturnToMatchmakingIfNotTransitionedByDeadline(new Deadline(10));

			ListenUntilTransitioned(roomStateTracker.rpcs.acceptGame, OpponentAccepted);
			IfOpponentHasLeftOrLeaves(OpponentRejected);
		}

		public void AcceptMatch() {
			weAccepted = true;
			roomStateTracker.rpcs.acceptGame.Send(new RoomStateTracker.Rpcs.PlayerData {
				rank = Player.rankLocal,
			});
			// If the opponent accepted first, this call completes the pair.
			ProceedIfBothAccepted();
		}

		public void RejectMatch() {
			matchmakingBlacklist.Add(opponentPublicId);
			ChangeState(new Matchmaking(deps));
		}

		void OpponentAccepted(RoomStateTracker.Rpcs.PlayerData opponentPlayerData) {
			// The opponent's rank is recorded as soon as their acceptance arrives, even before we
			// accept.
			matchInfoRecorder.SetOpponentRank(opponentPlayerData.rank);
			theyAccepted = true;
			ProceedIfBothAccepted();
		}

		void OpponentRejected() {
			matchmakingBlacklist.Add(opponentPublicId);
			ChangeState(new Matchmaking(deps));
		}

		void ProceedIfBothAccepted() {
			if (weAccepted && theyAccepted) {
				ChangeState(new SendingOrReceivingLevel(deps, MatchType.MatchmadeMatch));
			}
		}
	}
}
