/*
 * Swaps end-of-match stats with a human opponent: our score and rank are sent, and the opponent's
 * arrive on the same RPC channel. Receiving them or the opponent leaving both move on to
 * ViewingHumanGameResults with the same match type. If neither moves the state on before the
 * deadline, the player is disconnected.
 */
namespace MPStates
{
	public class ExchangingStatsAfterHumanGame : MPStateBase
	{
		readonly MatchType matchType;
		
		public ExchangingStatsAfterHumanGame(Dependencies deps, MatchType matchType) : base(deps)
		{
			this.matchType = matchType;
		}

		public override void Start()
		{
			DisconnectIfNotTransitionedByDeadline(new Ralbevel.Deadline(10));
			
			IfOpponentHasLeftOrLeaves(OpponentLeft);

			roomStateTracker.rpcs.afterGameInfo.Send(new RoomStateTracker.Rpcs.PlayerInfoAfterGame
			{
				score = matchInfoRecorder.matchInfo.ourScore,
				rank = matchInfoRecorder.matchInfo.ourRank
			});

			this.ListenUntilTransitioned(
				roomStateTracker.rpcs.afterGameInfo,
				(info) => OpponentInfoReceived(info)
			);
		}

		void OpponentInfoReceived(RoomStateTracker.Rpcs.PlayerInfoAfterGame info)
		{
			matchInfoRecorder.SetOpponentScore(info.score);
			matchInfoRecorder.SetOpponentRank(info.rank);

			// Only friend matches keep the opponent's reported rank, stored on the Friends record
			// for their public id.
			if (matchInfoRecorder.matchInfo.isFriendMatch)
				Friends.instance.SetFriendMultiplayerRank(matchInfoRecorder.matchInfo.opponentPublicId, info.rank);
			
			ChangeState(new ViewingHumanGameResults(deps, matchType));
		}

		void OpponentLeft()
		{
			ChangeState(new ViewingHumanGameResults(deps, matchType));
		}
	}
}
