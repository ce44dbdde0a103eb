/*
 * Plays a match against a locally simulated bot. The bot is built from its identity, the game
 * clock, a simulated connection and the level string, and it is advanced by Update. Its events
 * drive the board and the recorder: letters it drops or removes appear as opponent blocks, its
 * words drop letters for us, and its loss ends the game. Either side losing records the outcome
 * plus the bot's score and rank, then moves to ReportResultToBackendAfterBotGame.
 */
using System;
using Ralbevel;
using UnityEngine;

namespace MPStates {
	public class InBotGame : InGame {
		readonly MultiplayerBot bot;

		/// <summary>
		/// Always a BotMatch, so InGame.Start never marks it as a friend match.
		/// </summary>
		public InBotGame(Dependencies deps, Guid matchId, MultiplayerBotIdentity botIdentity, string level) : base(deps, matchId, MatchType.BotMatch) {
			bot = new MultiplayerBot(botIdentity, CurrentGame.clock, new MultiplayerBotSimulatedConnection(), level);
		}

		protected override void StartInGame() {
			// The letter, removal, word and loss handlers below are each removed again on exit.
			bot.onLetterDropped += BotLetterDropped;
			onStateExited += () => { 
				bot.onLetterDropped -= BotLetterDropped;
			};

			bot.onLettersRemoved += BotLettersRemoved;
			onStateExited += () => { 
				bot.onLettersRemoved -= BotLettersRemoved;
			};

			bot.onBotPlayedWord += BotPlayedWord;
			onStateExited += () => { 
				bot.onBotPlayedWord -= BotPlayedWord;
			};

			bot.onBotLost += BotLost;
			onStateExited += () => { 
				bot.onBotLost -= BotLost;
			};

			// A simulated connection drop goes to Idle without recording an outcome or reporting a
			// result.
			bot.onSimulatedConnectionLost += Disconnect;
			onStateExited += () => { 
				bot.onSimulatedConnectionLost -= Disconnect;
			};
		}

		public override void Update() {
			// The bot advances only through these calls.
			bot.Update();
		}

		public override void LocalPlayerMadeWord(string word, int newScore) {
			matchInfoRecorder.AddWordPlayedByUs(word, newScore);
			bot.TheHumanFoundAWord(word);
		}

		/// <summary>
		/// There is no remote player, so local block changes need no forwarding.
		/// </summary>
		public override void LocalPlayerBlockAdded(int x, int y) {}
		public override void LocalPlayerBlockRemoved(int x, int y) {}

		public override void LocalPlayerLost() {
			// The bot is told first, then the loss is recorded and the game ends.
			bot.TheHumanLost();
			EndGame(MultiplayerMatchInfo.Outcome.TheyWon);
		}

		void BotLetterDropped(Point pt) {
			// Narrowed to short, the same coordinate type the human path passes.
			actions.AddOpponentBlock((short)pt.x, (short)pt.y);
		}

		void BotLettersRemoved(Point[] points) {
			foreach (var block in points) {
				actions.RemoveOpponentBlock((short)block.x, (short)block.y);
			}
		}

		void BotPlayedWord(string word) {
			matchInfoRecorder.AddWordPlayedByOpponent(word);
			actions.DropLettersForWordMadeByOpponent(word);
		}

		void BotLost() {
			EndGame(MultiplayerMatchInfo.Outcome.WeWon);
		}

		void EndGame(MultiplayerMatchInfo.Outcome outcome) {
			// The score and rank come from the bot itself, since no RPC supplies them here.
			matchInfoRecorder.SetOutcomeAndIncrementVictoryCounter(outcome, false, this.ourGemUses);
			matchInfoRecorder.SetOpponentScore(bot.score);
			matchInfoRecorder.SetOpponentRank(bot.identity.rank);
			ChangeState(new ReportResultToBackendAfterBotGame(deps, bot.identity));
		}
	}
}
