// Stand-in for Unity's coroutine types and yield instructions. Engine runs them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction {}

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind { NextFrame, GameTime, FixedUpdate, EndOfFrame, Condition }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal WaitKind waitKind;
        private int readyFrame;
        private double readyTime;
        private Func<bool> condition;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal void Finish() { done = true; }

        internal void Wait(object instruction)
        {
            readyFrame = Time.frameCount + 1;
            switch (instruction)
            {
                case WaitForSeconds w:
                    waitKind = WaitKind.GameTime;
                    readyTime = Time.time + w.seconds;
                    break;
                case WaitForFixedUpdate _:
                    waitKind = WaitKind.FixedUpdate;
                    break;
                case WaitForEndOfFrame _:
                    waitKind = WaitKind.EndOfFrame;
                    break;
                case Coroutine other:
                    waitKind = WaitKind.Condition;
                    condition = () => other.done;
                    break;
                case AsyncOperation op:
                    waitKind = WaitKind.Condition;
                    condition = () => op.isDone;
                    break;
                default:
                    waitKind = WaitKind.NextFrame;
                    break;
            }
        }

        internal bool IsReadyAfterUpdate()
        {
            switch (waitKind)
            {
                case WaitKind.NextFrame: return Time.frameCount >= readyFrame;
                case WaitKind.GameTime: return Time.time >= readyTime;
                case WaitKind.Condition: return Time.frameCount >= readyFrame && condition();
                default: return false;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        private readonly float end;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
            end = Time.realtimeSinceStartup + time;
        }

        /// <summary>
        /// The wait here is timed from construction and ignores later changes to waitTime. Unity's
        /// starts timing when keepWaiting is first read, uses the current waitTime, and starts over
        /// when the instance is yielded again.
        /// </summary>
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < end; } }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction {}

    public sealed class WaitForEndOfFrame : YieldInstruction {}

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() {}
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool done;
        private Action<AsyncOperation> onCompleted;

        public virtual bool isDone { get { return done; } }
        /// <summary>
        /// Only 0 or 1 here, while Unity reports values in between while an operation is under way.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else onCompleted += value;
            }
            remove { onCompleted -= value; }
        }

        internal void Complete()
        {
            done = true;
            onCompleted?.Invoke(this);
            onCompleted = null;
        }
    }
}
