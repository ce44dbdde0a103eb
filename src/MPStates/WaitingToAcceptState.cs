/*
 * Adds an opponent name and operations to accept or reject a match to the base state.
 */
namespace MPStates {
    public interface WaitingToAcceptState : MPState {
        string opponentName { get; }
        void AcceptMatch ();
        void RejectMatch ();
    }
}
