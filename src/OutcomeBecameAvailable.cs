// Marks the multiplayer states in which the match's outcome is known.
public interface OutcomeBecameAvailable {}
