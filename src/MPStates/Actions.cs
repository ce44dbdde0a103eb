/*
 * Declares the operations for changing the multiplayer state and for generating, receiving and
 * altering level data during a match.
 */
namespace MPStates {
    public interface Actions {
        void ChangeState (MPState expectedOldState, MPState newState);

        // Level
        string GenerateLevel (bool isLocalBotGame);
        void ReceiveLevel (string levelData);
        void DropLettersForWordMadeByOpponent (string word);
        void AddOpponentBlock (short x, short y);
        void RemoveOpponentBlock (short x, short y);
        void IndicateOtherPlayerHasLeftAfterMatch ();
    }
}
