using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The tutorial's finger, moved by its queued steps on the stepped loop.
    public class TutorialFingerTests
    {
        public TutorialFingerTests() { EngineLoop.Start(); }

        [Fact]
        public void AMoveEndsWithTheFingertipOnItsDestination()
        {
            TutorialFinger finger = new GameObject("Finger").AddComponent<TutorialFinger>();
            finger.EnqueueSetPosition(Vector2.zero);
            finger.EnqueueMove(new Vector2(2f, 0f), 0.5f);
            EngineLoop.Until(() => finger.isAnimQueueEmpty);
            // The transform is the fingertip's point shifted by the tip's offset (1.2, -1.7).
            Assert.Equal(3.2f, finger.transform.position.x, 4);
            Assert.Equal(-1.7f, finger.transform.position.y, 4);

            finger.EnqueueMove(new Vector2(4f, 1f), 0f);
            EngineLoop.Until(() => finger.isAnimQueueEmpty);
            Assert.Equal(5.2f, finger.transform.position.x, 4);
            Assert.Equal(-0.7f, finger.transform.position.y, 4);
        }
    }
}
