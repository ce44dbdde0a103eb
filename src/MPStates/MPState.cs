/*
 * Defines the common contract for a multiplayer state, with its name, start, update and exit
 * hooks, plus the kinds of match.
 */
namespace MPStates {
    public interface MPState {
        Dependencies deps { get; }
        string name { get; }

        // Methods for implementing states
        void Start ();
        void Update ();
        bool stateHasBeenExited { get; }
        void StateExited ();
    }

    public enum MatchType {
        MatchmadeMatch,
        FriendMatch,
        BotMatch
    }
}
