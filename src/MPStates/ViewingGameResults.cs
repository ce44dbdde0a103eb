/*
 * Adds operations for an opponent leaving and for agreeing to a rematch to the base state.
 */
namespace MPStates {
    public interface ViewingGameResults : MPState {
        void OpponentLeft ();
        void AgreeToRematch ();
    }
}
