namespace Ralbevel {
    // How CoroutineTask.WithRetriesAsync spaces its attempts: the delay starts at firstDelay and
    // becomes (delay + delayAddition) * delayMultiplier, at most maxDelay.
    public class RetrySettings {
        public int maxAttempts;
        public double firstDelay;
        public double maxDelay;
        public double delayAddition;
        public double delayMultiplier;
    }
}
