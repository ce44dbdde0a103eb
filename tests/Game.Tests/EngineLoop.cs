using System;
using System.IO;
using UnityEngine;
using Xunit;

// The tests run one at a time: the game and the engine stand-in keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Starts the engine stand-in on a fresh data folder and steps its loop by a fixed time.
    public static class EngineLoop
    {
        public const float FrameSeconds = 1f / 60f;

        public static string Start()
        {
            string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Engine.Init(folder);
            return folder;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Step(FrameSeconds);
        }

        // Steps until the condition holds, failing after the given real time.
        public static void Until(Func<bool> condition, double seconds = 5)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Engine.Step(FrameSeconds);
                System.Threading.Thread.Sleep(1);
            }
        }
    }
}
