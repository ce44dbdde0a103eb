/*
 * Results screen after a bot match. The bot's rematch decision is scheduled in the constructor
 * after a random real-time delay, and the player's choice comes through AgreeToRematch. A new
 * InBotGame starts once both have agreed, in either order. A bot that refuses is shown as having
 * left.
 */
using System;
using Ralbevel;
using UnityEngine;

namespace MPStates
{
	public class ViewingBotGameResults : MPStateBase, ViewingGameResults
	{
		MultiplayerBotIdentity botIdentity;
		bool weAgreedToRematch;
		bool botAgreedToRematch;
		
		public ViewingBotGameResults(Dependencies deps, MultiplayerBotIdentity botIdentity) : base(deps)
		{
			this.botIdentity = botIdentity;

			float botRematchDelay = UnityEngine.Random.Range(0.5f, 2.5f);

			CoroutineTask.RealTimeDelay(botRematchDelay).WhenSucceeded(() =>
			{
				if (!stateHasBeenExited)
				{
					if (botIdentity.WouldAcceptRematch())
					{
						botAgreedToRematch = true;
						RematchIfBothAgreed();
					}
					else
						OpponentLeft();
				}
			});
		}

		public void OpponentLeft()
		{
			actions.IndicateOtherPlayerHasLeftAfterMatch();
		}

		public void AgreeToRematch()
		{
			weAgreedToRematch = true;
			RematchIfBothAgreed();
		}

		void RematchIfBothAgreed()
		{
			if (weAgreedToRematch && botAgreedToRematch)
			{
				botIdentity.OnRematch();
				
				string level = actions.GenerateLevel(true);
				// Each rematch gets a fresh match id.
				Guid matchId = Guid.NewGuid();
				ChangeState(new InBotGame(deps, matchId, botIdentity, level));
			}
		}
	}
}
