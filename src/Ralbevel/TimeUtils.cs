/*
 * Time helpers: the current Unix time, and a real-time delay that can be cancelled.
 */
using System;

namespace Ralbevel {
    public static class TimeUtils {
        private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double GetCurrentUnixTimestampSeconds() {
            // Fractional seconds since the Unix epoch; both sides are UTC, so the local time zone
            // plays no part.
            return (DateTime.UtcNow - unixEpoch).TotalSeconds;
        }

        // Calls onElapsed after the given real time, unless the returned action is called first.
        public static Action CancellableRealTimeDelay(double seconds, Action onElapsed) {
            MutableBox<bool> cancelled = new MutableBox<bool>(false);
            Action interrupt;
            CoroutineTask.InterruptableRealTimeDelay(seconds, out interrupt).WhenSucceeded(() => {
                if (!cancelled.value) {
                    onElapsed();
                }
            });
            return () => {
                // The flag is set before interrupt runs. Even if interrupting finishes the delay
                // at once, the waiting callback already sees the flag and skips onElapsed.
                cancelled.value = true;
                interrupt();
            };
        }
    }
}
