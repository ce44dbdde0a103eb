/*
 * Checks multiplayer rules without a network. A matchmade-match state is built on Dependencies
 * with a RecordedActions that only keeps the state it is asked to change to. Rejecting the match
 * blacklists the opponent's public id and returns to Matchmaking, and the blacklist keeps only the
 * latest twenty ids. A MultiplayerMatchInfoRecorder adds up victories over rematches until Reset.
 */
using System;
using System.Linq;
using MPStates;
using Xunit;

namespace Game.Tests
{
    public class MultiplayerRuleTests
    {
        // Records the state changes a state asks for.
        private class RecordedActions : Actions
        {
            public MPState newState;
            /// <summary>
            /// Only the last requested state is kept, and expectedOldState is ignored.
            /// </summary>
            public void ChangeState(MPState expectedOldState, MPState newState) { this.newState = newState; }
            public string GenerateLevel(bool isLocalBotGame) { return null; }
            public void ReceiveLevel(string levelData) {}
            public void DropLettersForWordMadeByOpponent(string word) {}
            public void AddOpponentBlock(short x, short y) {}
            public void RemoveOpponentBlock(short x, short y) {}
            public void IndicateOtherPlayerHasLeftAfterMatch() {}
        }

        [Fact]
        public void RejectedOpponentIsBlacklistedAndTheBlacklistKeepsTheLatestTwenty()
        {
            var actions = new RecordedActions();
            var blacklist = new MatchmakingBlacklist();
            var deps = new Dependencies(actions, new MultiplayerMatchInfoRecorder(), null, null, null, blacklist, null);
            // 42 is the opponent's public id and "Bob" the name shown.
            new WaitingForBothToAcceptMatchmadeMatch(deps, 42, "Bob").RejectMatch();
            Assert.IsType<Matchmaking>(actions.newState);
            Assert.Equal(new ulong[] { 42 }, blacklist.GetBlacklistedOpponentPublicIds());

            // Adding ids 1..20 after 42 must push 42 out, the oldest entry, leaving exactly 1..20
            // in the order they were added.
            for (ulong id = 1; id <= 20; id++) blacklist.Add(id);
            Assert.Equal(Enumerable.Range(1, 20).Select(i => (ulong)i), blacklist.GetBlacklistedOpponentPublicIds());
        }

        [Fact]
        public void VictoriesAddUpOverRematchesUntilANewOpponent()
        {
            var recorder = new MultiplayerMatchInfoRecorder();
            recorder.SetOpponentIdAndName(7, "Bob");
            // Two wins, one loss and one draw: the draw counts for neither side, giving 2 to 1.
            var outcomes = new[] { MultiplayerMatchInfo.Outcome.WeWon, MultiplayerMatchInfo.Outcome.TheyWon, MultiplayerMatchInfo.Outcome.Draw, MultiplayerMatchInfo.Outcome.WeWon };
            foreach (var outcome in outcomes)
            {
                // ResetBeforeMatch clears the words for each rematch but keeps the victory counts,
                // so only one "cat" is left after four matches.
                recorder.ResetBeforeMatch(Guid.NewGuid());
                recorder.AddWordPlayedByUs("cat", 300);
                recorder.SetOutcomeAndIncrementVictoryCounter(outcome, false, default);
            }
            MultiplayerMatchInfo info = recorder.matchInfo;
            Assert.Equal(2, info.ourVictories);
            Assert.Equal(1, info.opponentVictories);
            Assert.Equal(new[] { "cat" }, info.wordsWePlayed);
            Assert.Equal("Bob", info.opponentName);

            // Reset, as for a new opponent, sets both victory counts back to zero.
            recorder.Reset();
            Assert.Equal(0, recorder.matchInfo.ourVictories + recorder.matchInfo.opponentVictories);
        }
    }
}
