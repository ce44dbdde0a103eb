// Stand-in for Unity's Time: time and deltaTime follow Engine's loop; realtimeSinceStartup is the clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Starts when Time is first used, so realtimeSinceStartup counts from then, not from
        /// program start as in Unity.
        /// </summary>
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static float frameTime, frameDeltaTime;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static float time { get { return Engine.inFixedStep ? fixedTime : frameTime; } }
        public static float deltaTime { get { return Engine.inFixedStep ? fixedDeltaTime : frameDeltaTime; } }

        internal static void BeginFrame(float dt)
        {
            if (dt > maximumDeltaTime) dt = maximumDeltaTime;
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            frameDeltaTime = dt * timeScale;
            frameTime += frameDeltaTime;
        }

        internal static void Reset()
        {
            frameTime = frameDeltaTime = fixedTime = unscaledTime = unscaledDeltaTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}

namespace UnityEngine.Profiling
{
    // Stand-in for Unity's profiler: nothing is measured.
    public static class Profiler {}
}
