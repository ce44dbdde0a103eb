/*
 * Results screen after a human match. Agreement to a rematch is exchanged over the agreeToRematch
 * RPC. Once both sides have agreed, in either order, the state moves to SendingOrReceivingLevel
 * with the same match type.
 */
namespace MPStates
{
	public class ViewingHumanGameResults : MPStateBase, ViewingGameResults
	{
		readonly MatchType matchType;
		
		bool opponentAgreedToRematch;
		bool weAgreedToRematch;
		
		public ViewingHumanGameResults(Dependencies deps, MatchType matchType) : base(deps)
		{
			this.matchType = matchType;
		}

		public override void Start()
		{
			IfOpponentHasLeftOrLeaves(OpponentLeft);

			this.ListenUntilTransitioned(roomStateTracker.rpcs.agreeToRematch,
				(_) => OpponentAgreedToRematch()
			);
		}
		
		public void OpponentLeft()
		{
			actions.IndicateOtherPlayerHasLeftAfterMatch();
		}
		
		public void AgreeToRematch()
		{
			// The RPC goes out only once, and pressing again just re-checks whether both sides
			// have agreed.
			if (!weAgreedToRematch)
			{
				weAgreedToRematch = true;
				roomStateTracker.rpcs.agreeToRematch.Send(Ralbevel.Unit.instance);
			}
			
			RematchIfBothAgreed();
		}
		
		void OpponentAgreedToRematch()
		{
			opponentAgreedToRematch = true;
			RematchIfBothAgreed();
		}

		void RematchIfBothAgreed()
		{
			if (weAgreedToRematch && opponentAgreedToRematch)
				ChangeState(new SendingOrReceivingLevel(deps, matchType));
		}
	}
}
