// Stand-in for Unity's Input: touches, the mouse position and keys, fed by the host or a test.
// Each fed frame is taken by one frame of Engine's loop, in order.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly Queue<Touch?> touchFrames = new Queue<Touch?>();
        private static readonly Queue<KeyCode> keyFrames = new Queue<KeyCode>();
        private static Touch? currentTouch;
        private static KeyCode currentKey;

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return currentTouch.HasValue ? 1 : 0; } }

        public static Touch GetTouch(int index) { return currentTouch.Value; }

        public static bool GetKeyDown(KeyCode key) { return currentKey == key; }

        // One finger: down at the first screen point, moved through the rest, up at the last.
        public static void FeedTouch(IList<Vector2> screenPoints)
        {
            for (int i = 0; i < screenPoints.Count; i++)
            {
                TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
                touchFrames.Enqueue(new Touch { position = screenPoints[i], phase = phase });
            }
            touchFrames.Enqueue(new Touch { position = screenPoints[screenPoints.Count - 1], phase = TouchPhase.Ended });
            touchFrames.Enqueue(null);
        }

        public static void FeedKey(KeyCode key) { keyFrames.Enqueue(key); }

        public static bool idle { get { return touchFrames.Count == 0 && keyFrames.Count == 0; } }

        internal static void BeginFrame()
        {
            currentTouch = touchFrames.Count > 0 ? touchFrames.Dequeue() : null;
            if (currentTouch.HasValue) mousePosition = currentTouch.Value.position;
            currentKey = keyFrames.Count > 0 ? keyFrames.Dequeue() : KeyCode.None;
        }

        internal static void Reset()
        {
            touchFrames.Clear();
            keyFrames.Clear();
            currentTouch = null;
            currentKey = KeyCode.None;
        }
    }
}
