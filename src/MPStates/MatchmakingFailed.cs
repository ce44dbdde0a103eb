/*
 * Holds on a failed search and returns to Idle when a Deadline of 4 lapses, unless the state has
 * been left earlier.
 */
using Ralbevel;

namespace MPStates {
	public class MatchmakingFailed : MPStateBase {
		public MatchmakingFailed(Dependencies deps) : base(deps) {}

		public override void Start() {
			DisconnectIfNotTransitionedByDeadline(new Deadline(4));		
		}
	}
}
