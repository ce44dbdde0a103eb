/*
 * Drives CoroutineTask chains, deadlines, AwaitAll and CoroutineQueue by stepping the engine loop
 * a set number of frames, then checks when each task completes and with what value or exception.
 * Promises stand in for work whose end the test decides by calling Fulfill or Fail between steps.
 */
using System;
using System.Collections;
using Ralbevel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CoroutineTaskTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts on a fresh engine and data
        /// folder.
        /// </summary>
        public CoroutineTaskTests() { EngineLoop.Start(); }

        private static IEnumerator CountFrames(int frames, Action<int> done)
        {
            for (int i = 0; i < frames; i++) yield return null;
            done(frames);
        }

        [Fact]
        public void ChainRunsOnTheLoopAndCarriesValues()
        {
            // CountFrames(3) yields three times and gives 3, and Transform makes that 30. The
            // second coroutine counts two more frames and gives 30 + 2 = 32. Four frames are too
            // few for both coroutines; six are enough.
            var task = CoroutineTask.Start<int>(done => CountFrames(3, done))
                .Transform(n => n * 10)
                .TransformAsync(n => CoroutineTask.Start<int>(done => CountFrames(2, k => done(n + k))));
            EngineLoop.Frames(4);
            Assert.False(task.hasCompleted);
            EngineLoop.Frames(2);
            Assert.Equal(32, task.GetValueAssumingReady());
        }

        [Fact]
        public void FailureSkipsTheChainUntilCaught()
        {
            bool ranAfterFailure = false;
            // Throwing never calls done. It fails after one frame, so the Transform step is
            // skipped and Catch turns the exception into the length of "boom", which is 4.
            var task = CoroutineTask.Start<int>(done => Throwing())
                .Transform(n => { ranAfterFailure = true; return n; })
                .Catch(e => e.Message.Length);
            EngineLoop.Frames(3);
            Assert.False(ranAfterFailure);
            Assert.Equal("boom".Length, task.GetValueAssumingReady());
        }

        private static IEnumerator Throwing()
        {
            yield return null;
            throw new InvalidOperationException("boom");
        }

        [Fact]
        public void DeadlineFailsATaskThatTakesTooLong()
        {
            // Nothing ever settles this promise, so only the deadline can complete late.
            var never = new Promise<int>();
            var late = CoroutineTask.WithDeadline(never.task, new Deadline(0.1));
            var inTime = CoroutineTask.WithDeadline(CoroutineTask.Start<int>(done => CountFrames(1, done)), new Deadline(5));
            EngineLoop.Until(() => late.hasCompleted && inTime.hasCompleted);
            Assert.IsType<DeadlineExceededException>(late.GetExceptionAssumingFailed());
            Assert.Equal(1, inTime.GetValueAssumingReady());
        }

        [Fact]
        public void AwaitAllWaitsForEveryTaskAndKeepsTheFirstFailure()
        {
            // Values come back in argument order, [2, 1], even though the second task finishes
            // first.
            var all = CoroutineTask.AwaitAll(
                CoroutineTask.Start<int>(done => CountFrames(2, done)),
                CoroutineTask.Start<int>(done => CountFrames(1, done)));
            var first = new Promise();
            var second = new Promise();
            var failing = CoroutineTask.AwaitAll(first.task, second.task);
            EngineLoop.Frames(3);
            Assert.Equal(new[] { 2, 1 }, all.GetValueAssumingReady());

            // After the first failure, the combined task still waits for the second task, then
            // reports the first exception rather than the later one.
            first.Fail(new Exception("first"));
            Assert.False(failing.hasCompleted);
            second.Fail(new Exception("second"));
            Assert.Equal("first", failing.GetExceptionAssumingFailed().Message);

            // With no tasks, AwaitAll has already succeeded, with an empty array.
            Assert.Empty(CoroutineTask.AwaitAll(new CoroutineTask<int>[0]).GetValueAssumingReady());
            Assert.True(CoroutineTask.AwaitAll(new CoroutineTask[0]).hasSucceeded);
        }

        [Fact]
        public void QueueRunsTasksInTurnAndTellsWhenTheLastOneIsDone()
        {
            var queue = new CoroutineQueue();
            int lastDone = 0;
            queue.onLastTaskCompleted += () => lastDone++;
            var first = new Promise();
            var second = new Promise();
            queue.EnqueueAsync(() => first.task);
            queue.EnqueueAsync(() => second.task);
            // The first task is done, but the queue keeps running while the second is pending, so
            // the event has not fired yet.
            first.Fulfill();
            EngineLoop.Frames(2);
            Assert.Equal(0, lastDone);
            Assert.True(queue.isRunning);
            second.Fulfill();
            EngineLoop.Frames(2);
            Assert.Equal(1, lastDone);
            Assert.False(queue.isRunning);
        }
    }
}
