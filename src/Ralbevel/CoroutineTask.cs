/*
 * Provides a one-shot completion object for work run as Unity coroutines, much like a promise. A
 * task starts incomplete and is completed at most once through _CompleteSuccessfully or
 * _CompleteWithFailure, which run the callbacks registered by WhenSucceeded and WhenFailed and
 * then drop them; a second completion throws. Each chaining method creates a new task and
 * registers callbacks on the current one, so results and exceptions flow down a chain without
 * blocking. The static Start overloads wrap an IEnumerator in CoroutineWrapper, which turns its
 * setResult call, its normal end or a thrown exception into completion; delays, retries, deadlines
 * and AwaitAll are all built from these pieces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Ralbevel {
    [MustUseAttribute]
    public class CoroutineTask
    {
        #region Creation

        /// <summary>
        /// Only code in this assembly can create a bare task; other code gets tasks from Start, the
        /// From helpers or the chaining methods.
        /// </summary>
        internal CoroutineTask() {}

        #endregion

        #region Querying State

        public bool hasCompleted { get; private set; }

        /// <summary>
        /// exception is set only in _CompleteWithFailure, so this is false both while the task runs
        /// and after it succeeds.
        /// </summary>
        public bool hasFailed {
            get { return exception != null; }
        }

        /// <summary>
        /// The hasCompleted check is needed because exception is also null while the task is still
        /// running.
        /// </summary>
        public bool hasSucceeded {
            get { return hasCompleted && exception == null; }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Both lists are set to null once the task completes, which is why the When methods check
        /// hasCompleted before adding to them.
        /// </summary>
        private List<Action> successCallbacks = new List<Action>();
        private List<Action<Exception>> failureCallbacks = new List<Action<Exception>>();

        private Exception exception = null;

        /// <summary>
        /// Throws instead of returning null when the task is still running or has succeeded.
        /// </summary>
        public System.Exception GetExceptionAssumingFailed() {
            if (!hasFailed) {
                throw new Exception("CoroutineTask has not failed. Your code should check isFailed first, or use callbacks.");
            }
            return exception;
        }

        #endregion

        #region Debug

        /// ToString gives you some debugging info.
        public override string ToString() {
            if (hasSucceeded) {
                return "CoroutineTask([successful])";
            } else if (hasFailed) {
                return "CoroutineTask(exception=" + exception + ")";
            }
            return "CoroutineTask([in progress])";
        }

        #endregion

        #region Synchronous Callbacks

        /// <summary>
        /// On a task that has already failed, onSuccess is dropped and never runs. Callbacks
        /// registered before completion run in the order they were added.
        /// </summary>
        public void WhenSucceeded(Action onSuccess) {
            if (hasSucceeded) {
                // If already succeeded, just invoke the callback immediately.
                onSuccess();
            } else if (!hasCompleted) {
                // If incomplete, register a normal callback to run later.
                successCallbacks.Add(onSuccess);
            }
        }

        /// <summary>
        /// Mirror of WhenSucceeded: after a success, onFailure is dropped.
        /// </summary>
        public void WhenFailed(Action<Exception> onFailure) {
            if (hasFailed) {
                // If already failed, just invoke the callback immediately.
                onFailure(exception);
            } else if (!hasCompleted) {
                // If incomplete, register a normal callback to run later.
                failureCallbacks.Add(onFailure);
            }
        }

        /// <summary>
        /// Exactly one of the two callbacks runs, when the task completes, or at once if it already
        /// has.
        /// </summary>
        public void WhenComplete(Action onSuccess, Action<Exception> onFailure) {
            WhenSucceeded(onSuccess);
            WhenFailed(onFailure);
        }

        /// <summary>
        /// The exception is discarded; use WhenComplete when it matters.
        /// </summary>
        public void WhenSucceededOrFailed(Action onSuccessOrFailure) {
            WhenComplete(() => onSuccessOrFailure(), _ => onSuccessOrFailure());
        }

        #endregion

        #region Chaining

        /// <summary>
        /// The returned task follows this one: if this task fails, f is skipped and the same
        /// exception is passed on; if f throws, the returned task fails with that exception
        /// instead.
        /// </summary>
        public CoroutineTask AndThen(Action f) {
            CoroutineTask task = new CoroutineTask();
            WhenComplete(
                () => {
                    try {
                        f.Invoke();
                        task._CompleteSuccessfully();
                    } catch (Exception e) {
                        task._CompleteWithFailure(e);
                    }
                },
                e => task._CompleteWithFailure(e)
            );
            return task;
        }

        /// <summary>
        /// Like AndThen, but f starts another task, and the returned task completes only when that
        /// follow-up does, with its outcome. A throw from f itself, before it returns a task, also
        /// fails the returned task.
        /// </summary>
        public CoroutineTask AndThenAsync(Func<CoroutineTask> f) {
            CoroutineTask task = new CoroutineTask();
            WhenComplete(
                () => {
                    CoroutineTask followupTask;
                    try {
                        followupTask = f.Invoke();
                    } catch (Exception e) {
                        task._CompleteWithFailure(e);
                        return;
                    }
                    followupTask.WhenComplete(
                        task._CompleteSuccessfully,
                        task._CompleteWithFailure
                    );
                },
                task._CompleteWithFailure
            );
            return task;
        }

        /// <summary>
        /// On success the returned typed task carries f's return value; for example, a completed
        /// task transformed with () =&gt; 42 gives a task whose result is 42.
        /// </summary>
        public CoroutineTask<TResult> Transform<TResult>(Func<TResult> f) {
            CoroutineTask<TResult> task = new CoroutineTask<TResult>();
            WhenComplete(
                () => {
                    try {
                        task._CompleteSuccessfully(f.Invoke());
                    } catch (Exception e) {
                        task._CompleteWithFailure(e);
                    }
                },
                e => task._CompleteWithFailure(e)
            );
            return task;
        }

        /// <summary>
        /// Same behaviour as AndThenAsync, written with lambdas in place of method groups.
        /// </summary>
        public CoroutineTask TransformAsync(Func<CoroutineTask> f) {
            CoroutineTask task = new CoroutineTask();
            WhenComplete(
                () => {
                    CoroutineTask followupTask;
                    try {
                        followupTask = f.Invoke();
                    } catch (Exception e) {
                        task._CompleteWithFailure(e);
                        return;
                    }
                    followupTask.WhenComplete(
                        () => task._CompleteSuccessfully(),
                        e2 => task._CompleteWithFailure(e2)
                    );
                },
                e => task._CompleteWithFailure(e)
            );
            return task;
        }

        /// <summary>
        /// Typed form: the returned task takes the follow-up task's result, so the chain switches
        /// from an untyped task to a typed one.
        /// </summary>
        public CoroutineTask<TResult2> TransformAsync<TResult2>(Func<CoroutineTask<TResult2>> f) {
            CoroutineTask<TResult2> task = new CoroutineTask<TResult2>();
            WhenComplete(
                () => {
                    CoroutineTask<TResult2> followupTask;
                    try {
                        followupTask = f.Invoke();
                    } catch (Exception e) {
                        task._CompleteWithFailure(e);
                        return;
                    }
                    followupTask.WhenComplete(
                        result2 => task._CompleteSuccessfully(result2),
                        e2 => task._CompleteWithFailure(e2)
                    );
                },
                e => task._CompleteWithFailure(e)
            );
            return task;
        }

        /// <summary>
        /// Success passes through untouched. On failure, f sees the exception and the returned task
        /// succeeds, which swallows the error unless f throws; a throw, including a rethrow of the
        /// same exception, fails the returned task with it.
        /// </summary>
        public CoroutineTask Catch(Action<Exception> f) {
            CoroutineTask task = new CoroutineTask();
            WhenComplete(
                () => {
                    task._CompleteSuccessfully();
                },
                exception => {
                    try {
                        f(exception);
                        task._CompleteSuccessfully();
                    } catch (Exception newException) {
                        task._CompleteWithFailure(newException);
                    }
                }
            );
            return task;
        }

        /// <summary>
        /// Async form of Catch: on failure the returned task waits for the task f returns and takes
        /// its outcome; a throw from f before it returns a task fails the returned task at once.
        /// </summary>
        public CoroutineTask CatchAsync(Func<Exception,CoroutineTask> f) {
            CoroutineTask task = new CoroutineTask();
            WhenComplete(
                () => {
                    task._CompleteSuccessfully();
                },
                exception => {
                    try {
                        f(exception).WhenComplete(
                            () => {
                                task._CompleteSuccessfully();
                            },
                            e => {
                                task._CompleteWithFailure(e);
                            });
                    } catch (Exception newException) {
                        task._CompleteWithFailure(newException);
                    }
                }
            );
            return task;
        }

        /// <summary>
        /// action runs after either outcome, and the returned task depends only on action: the
        /// original exception is dropped, so a failed task followed by an action that does not
        /// throw gives a succeeded task.
        /// </summary>
        public CoroutineTask AfterSuccessOrFailure(Action action) {
            CoroutineTask task = new CoroutineTask();
            WhenSucceededOrFailed(() => {
                try {
                    action();
                    task._CompleteSuccessfully();
                } catch (Exception e) {
                    task._CompleteWithFailure(e);
                }
            });
            return task;
        }

        /// <summary>
        /// Chains a typed task after this one whatever its outcome; the original exception is lost,
        /// and the returned task mirrors the factory's task.
        /// </summary>
        public CoroutineTask<TResult2> AfterSuccessOrFailureAsync<TResult2>(Func<CoroutineTask<TResult2>> factory) {
            CoroutineTask<TResult2> task = new CoroutineTask<TResult2>();
            WhenSucceededOrFailed(() => {
                try {
                    factory().WhenComplete(
                        task._CompleteSuccessfully,
                        task._CompleteWithFailure
                    );
                } catch (Exception e) { // Catch exceptions invoking the factory too, not just those from the task.
                    task._CompleteWithFailure(e);
                }
            });
            return task;
        }

        /// <summary>
        /// Untyped form of the method above, with the same handling of a throwing factory.
        /// </summary>
        public CoroutineTask AfterSuccessOrFailureAsync(Func<CoroutineTask> factory) {
            CoroutineTask task = new CoroutineTask();
            WhenSucceededOrFailed(() => {
                try {
                    factory().WhenComplete(
                        task._CompleteSuccessfully,
                        task._CompleteWithFailure
                    );
                } catch (Exception e) { // Catch exceptions invoking the factory too, not just those from the task.
                    task._CompleteWithFailure(e);
                }
            });
            return task;
        }

        /// <summary>
        /// The returned task fails with the same exception, so code further down the chain still
        /// sees the error after it is logged.
        /// </summary>
        public CoroutineTask LogAndRethrowException(string doingWhat) {
            return Catch(e => {
                Debug.LogError("Error " + doingWhat + ": " + e);
                throw e;
            });
        }

        public void LogException(string doingWhat) {
            // The logging still happens because Catch registers its callback on this task; only
            // the returned task is thrown away.
            LogAndRethrowException(doingWhat);
        }

        /// <summary>
        /// A second completion of either kind throws. hasCompleted is set before the callbacks run,
        /// so a callback that registers more callbacks on this task gets them invoked at once
        /// instead of added to the list being iterated.
        /// </summary>
        internal void _CompleteSuccessfully() {
            if (hasCompleted) {
                throw new Exception("Already completed");
            }
            hasCompleted = true;
            foreach (Action callback in successCallbacks) {
                // Each callback is isolated: one that throws is logged and the remaining callbacks
                // still run.
                try {
                    callback();
                } catch (Exception e) {
                    Debug.LogError("CoroutineTask success callback threw an exception: " + e);
                }
            }
            CallbacksNoLongerNeeded();
        }

        internal void _CompleteWithFailure(Exception exception) {
            if (hasCompleted) {
                throw new Exception("Already completed");
            }
            // exception is stored before hasCompleted, so hasFailed is already true inside every
            // failure callback and anything they call.
            this.exception = exception;
            hasCompleted = true;
            foreach (Action<Exception> callback in failureCallbacks) {
                try {
                    callback(exception);
                } catch (Exception e) {
                    Debug.LogError("CoroutineTask failure callback threw an exception: " + e);
                }
            }
            CallbacksNoLongerNeeded();
        }

        /// <summary>
        /// After this the When methods never touch the lists, because hasCompleted is true.
        /// </summary>
        private void CallbacksNoLongerNeeded() {
            // Remove references to the callbacks once they've been called.
            successCallbacks = null;
            failureCallbacks = null;
        }

        #endregion

        #region Asynchronous Coroutines

        /// <summary>
        /// setResult must be called exactly once before the coroutine ends; CoroutineWrapper fails
        /// the task otherwise.
        /// </summary>
        public delegate IEnumerator CoroutineWithCallback<TResult>(Action<TResult> setResult);
        public delegate IEnumerator CoroutineWithCallback(Action setResult);
        /// <summary>
        /// A coroutine with no result: the task succeeds when it finishes without throwing.
        /// </summary>
        public delegate IEnumerator SimpleCoroutine();

        /// <summary>
        /// The task is returned incomplete; the coroutine started on the shared runner completes it
        /// when the wrapper ends.
        /// </summary>
        public static CoroutineTask<TResult> Start<TResult>(CoroutineWithCallback<TResult> f) {
            CoroutineTask<TResult> task = new CoroutineTask<TResult>();
            CoroutineRunner.instance.StartCoroutine(CoroutineWrapper<TResult>(task, f));
            return task;
        }

        public static CoroutineTask Start(CoroutineWithCallback f) {
            CoroutineTask task = new CoroutineTask();
            CoroutineRunner.instance.StartCoroutine(CoroutineWrapper(task, f));
            return task;
        }

        /// <summary>
        /// Adapts a plain coroutine to the callback shape: SimpleCoroutineWrapper calls done once
        /// the enumerator runs out.
        /// </summary>
        public static CoroutineTask Start(SimpleCoroutine f) {
            CoroutineTask task = new CoroutineTask();
            CoroutineRunner.instance.StartCoroutine(CoroutineWrapper(task, done => SimpleCoroutineWrapper(f, done)));
            return task;
        }

        /// <summary>
        /// Forwards every yielded value, so Unity waits on them as if f ran directly; an exception
        /// from MoveNext reaches CoroutineWrapper, and done is then never called.
        /// </summary>
        private static IEnumerator SimpleCoroutineWrapper(SimpleCoroutine f, Action done) {
            IEnumerator coroutine = f();
            while (coroutine.MoveNext()) {
                yield return coroutine.Current;
            }
            done();
        }

        /// <summary>
        /// Reuses the typed wrapper with Unit as the result: f's done becomes done(Unit.instance),
        /// and unitTask's outcome is copied onto task.
        /// </summary>
        private static IEnumerator CoroutineWrapper(CoroutineTask task, CoroutineWithCallback f) {
            CoroutineWithCallback<Unit> unitCoroutine = done => f(() => done(Unit.instance));
            CoroutineTask<Unit> unitTask = new CoroutineTask<Unit>();
            unitTask.WhenComplete(
                _ => {
                    task._CompleteSuccessfully();
                },
                e => {
                    task._CompleteWithFailure(e);
                }
            );
            return CoroutineWrapper(unitTask, unitCoroutine);
        }

        /// <summary>
        /// Being an iterator, this body, including the call to f, runs only when the runner first
        /// advances it, not when CoroutineWrapper is called.
        /// </summary>
        private static IEnumerator CoroutineWrapper<TResult>(CoroutineTask<TResult> task, CoroutineWithCallback<TResult> f) {
            bool resultWasSet = false;
            TResult localResult = default(TResult);
            IEnumerator coroutine;
            try {
                // A second call throws inside the coroutine's own code, so the exception comes out
                // of MoveNext and fails the task through the catch below.
                coroutine = f(result => {
                    if (resultWasSet) {
                        throw new Exception("Coroutine called its setResult more than once.");
                    } else {
                        localResult = result;
                        resultWasSet = true;
                    }
                });
            } catch (Exception e) {
                // Fail the task, then exit.
                task._CompleteWithFailure(e);
                yield break;
            }
            // C# forbids yield return inside a try that has a catch, so each step is advanced and
            // read inside the try and the value is yielded outside it.
            while (true) {
                object current;
                try {
                    // At the normal end the outcome depends only on whether setResult was called:
                    // a coroutine that yields twice and then calls setResult(5) completes with 5,
                    // while one that never calls it fails.
                    if (!coroutine.MoveNext()) {
                        if (resultWasSet) {
                            task._CompleteSuccessfully(localResult);
                        } else {
                            task._CompleteWithFailure(new Exception("Coroutine didn't call its setResult callback."));
                        }
                        break; // After completing the task, exit.
                    }
                    current = coroutine.Current;
                }
                catch (Exception e) {
                    // Fail the task, then exit.
                    task._CompleteWithFailure(e);
                    break;
                }
                yield return current;
            }
        }

        #endregion

        #region Functions returning already-completed tasks

        /// <summary>
        /// The task is already complete, so callbacks registered on it run at once.
        /// </summary>
        public static CoroutineTask Successful() {
            CoroutineTask task = new CoroutineTask();
            task._CompleteSuccessfully();
            return task;
        }

        public static CoroutineTask<TResult> FromResult<TResult>(TResult result) {
            CoroutineTask<TResult> task = new CoroutineTask<TResult>();
            task._CompleteSuccessfully(result);
            return task;
        }

        public static CoroutineTask FromException(Exception e) {
            CoroutineTask task = new CoroutineTask();
            task._CompleteWithFailure(e);
            return task;
        }

        public static CoroutineTask<TResult> FromException<TResult>(Exception e) {
            CoroutineTask<TResult> task = new CoroutineTask<TResult>();
            task._CompleteWithFailure(e);
            return task;
        }

        /// <summary>
        /// Turns a synchronous throw from factory into a failed task, so callers always get a task
        /// to chain on; WithRetriesAsync relies on this to treat both kinds of error alike.
        /// </summary>
        public static CoroutineTask<TResult> FromFactory<TResult>(Func<CoroutineTask<TResult>> factory) {
            try {
                return factory();
            } catch (Exception e) {
                return FromException<TResult>(e);
            }
        }

        public static CoroutineTask FromFactory(Func<CoroutineTask> factory) {
            try {
                return factory();
            } catch (Exception e) {
                return FromException(e);
            }
        }


        #endregion

        #region Scheduling

        /// <summary>
        /// Runs action on a later frame: the coroutine first yields null, which Unity resumes on
        /// the next frame, then passes action's result to done; a throw from action fails the task.
        /// </summary>
        public static CoroutineTask<TResult> ScheduleSyncFunction<TResult>(Func<TResult> action) {
            return Start<TResult>(
                done => ScheduleSyncFunctionImpl(action, done)
            );
        }

        public static CoroutineTask ScheduleSyncFunction(Action action) {
            return Start(
                done => ScheduleSyncFunctionImpl(action, done)
            );
        }

        private static IEnumerator ScheduleSyncFunctionImpl<TResult>(Func<TResult> action, Action<TResult> done) {
            yield return null;
            done(action());
        }

        private static IEnumerator ScheduleSyncFunctionImpl(Action action, Action done) {
            yield return null;
            action();
            done();
        }

        #endregion

        #region Real-time Scheduling

        /// <summary>
        /// Runs action, and after each failure for which shouldRetry returns true, waits and runs
        /// it again, up to maxAttempts runs in all. attemptsLeft and delay are captured by
        /// retryLoop, so each retry sees the values the last one left. With maxAttempts 3 the
        /// counter goes 3, 2, 1 and the third failure is rethrown; a maxAttempts of 1 or less means
        /// a single run.
        /// </summary>
        public static CoroutineTask<TResult> WithRetriesAsync<TResult>(
            Func<CoroutineTask<TResult>> action,
            RetrySettings retrySettings,
            Func<Exception, bool> shouldRetry
        ) {
            int attemptsLeft = retrySettings.maxAttempts;
            double delay = retrySettings.firstDelay;
            Func<CoroutineTask<TResult>> retryLoop = null;
            retryLoop = () =>
                FromFactory(action).CatchAsync(exception => {
                    // Rethrowing inside CatchAsync's callback makes the returned task fail with
                    // this exception.
                    if (attemptsLeft > 1 && shouldRetry(exception)) {
                        attemptsLeft--;
                        return RealTimeDelay(delay).TransformAsync(() => {
                            // The next wait grows after each one: with firstDelay 1, delayAddition
                            // 0.5, delayMultiplier 2 and maxDelay 5, the waits are 1, then (1 +
                            // 0.5) * 2 = 3, then min(5, 7) = 5.
                            delay = Math.Min(retrySettings.maxDelay, (delay + retrySettings.delayAddition) * retrySettings.delayMultiplier);
                            return retryLoop();
                        });
                    } else {
                        throw exception;
                    }
                });
            return retryLoop();
        }

        /// <summary>
        /// Untyped form of the retry loop above, with the same attempt counting and delay growth.
        /// </summary>
        public static CoroutineTask WithRetriesAsync(
            Func<CoroutineTask> action,
            RetrySettings retrySettings,
            Func<Exception, bool> shouldRetry
        ) {
            int attemptsLeft = retrySettings.maxAttempts;
            double delay = retrySettings.firstDelay;
            Func<CoroutineTask> retryLoop = null;
            retryLoop = () =>
                FromFactory(action).CatchAsync(exception => {
                    if (attemptsLeft > 1 && shouldRetry(exception)) {
                        attemptsLeft--;
                        return RealTimeDelay(delay).TransformAsync(() => {
                            delay = Math.Min(retrySettings.maxDelay, (delay + retrySettings.delayAddition) * retrySettings.delayMultiplier);
                            return retryLoop();
                        });
                    } else {
                        throw exception;
                    }
                });
            return retryLoop();
        }

        
        #endregion

        #region Unity Scheduling

        public static CoroutineTask WaitForFixedUpdate() {
            return Start(WaitForFixedUpdateImpl);
        }

        /// <summary>
        /// done runs after Unity's next fixed-rate physics step.
        /// </summary>
        private static IEnumerator WaitForFixedUpdateImpl(Action done) {
            yield return new WaitForFixedUpdate();
            done();
        }

        public static CoroutineTask WaitForEndOfFrame() {
            return Start(WaitForEndOfFrameImpl);
        }

        private static IEnumerator WaitForEndOfFrameImpl(Action done) {
            yield return new WaitForEndOfFrame();
            done();
        }
        
        /// <summary>
        /// A duration of zero or less returns an already-completed task without starting a
        /// coroutine. WaitForSeconds counts scaled game time, so the delay stretches or halts with
        /// Time.timeScale.
        /// </summary>
        public static CoroutineTask GameTimeDelay(float duration) {
            if (duration > 0) {
                return Start(done => GameTimeDelayCoroutine(duration, done));
            } else {
                return CoroutineTask.Successful();
            }
        }

        private static IEnumerator GameTimeDelayCoroutine(float duration, Action done) {
            if (duration > 0) {
                yield return new WaitForSeconds(duration);
            }
            done();
        }

                #endregion

        #region Real-time Scheduling

        /// <summary>
        /// Turns an absolute Unix time in seconds into a delay: a target 5 seconds from now waits 5
        /// seconds, and a time in the past completes at once.
        /// </summary>
        public static CoroutineTask RealTimeWaitUntil(double unixTimestampSeconds) {
            double delay = unixTimestampSeconds - TimeUtils.GetCurrentUnixTimestampSeconds();
            if (delay > 0) {
                return RealTimeDelay(delay);
            } else {
                return CoroutineTask.Successful();
            }
        }

        /// <summary>
        /// WaitForSecondsRealtime ignores Time.timeScale; seconds is narrowed to float for it.
        /// </summary>
        public static CoroutineTask RealTimeDelay(double seconds) {
            if (seconds > 0) {
                return Start(done => RealTimeDelayCoroutine(seconds, done));
            } else {
                return CoroutineTask.Successful();
            }
        }

        private static IEnumerator RealTimeDelayCoroutine(double seconds, Action done) {
            if (seconds > 0) {
                yield return new WaitForSecondsRealtime((float)seconds);
            }
            done();
        }

        /// <summary>
        /// Hands back, through interruptAction, a way to end the delay early. Interrupting calls
        /// done, so the task still succeeds, only sooner; once the delay has finished or been
        /// interrupted, further calls do nothing.
        /// </summary>
        public static CoroutineTask InterruptableRealTimeDelay(double seconds, out Action interruptAction) {
            MutableBox<bool> interrupted = new MutableBox<bool>(false);
            MutableBox<bool> finished = new MutableBox<bool>(false);
            IEnumerator coroutine = null;
            Action doneOnInterrupt = null;
            interruptAction = () => {
                if (!interrupted.value && !finished.value) {
                    interrupted.value = true;
                    // coroutine is null only until Start has run the callback below; an interrupt
                    // before then only sets the flag, and that callback then calls done at once
                    // and returns an empty coroutine.
                    if (coroutine != null) {
                        CoroutineRunner.instance.StopCoroutine(coroutine);
                        doneOnInterrupt();
                    }
                }
            };
            return Start(done => {
                if (interrupted.value) {
                    done();
                    return EmptyCoroutine();
                } else {
                    doneOnInterrupt = done;
                    coroutine = InterruptableRealTimeDelayCoroutine(seconds, interrupted, finished, done);
                    return coroutine;
                }
            });
        }

        private static IEnumerator InterruptableRealTimeDelayCoroutine(
            double seconds,
            MutableBox<bool> interrupted,
            MutableBox<bool> finished,
            Action callback
        ) {
            // Measures wall-clock time, polling once per fixed update; because the check follows
            // the yield, even a zero delay waits one fixed update.
            double endTime = TimeUtils.GetCurrentUnixTimestampSeconds() + seconds;
            do {
                yield return new WaitForFixedUpdate();
                // After an interrupt, done has already been called, so the loop leaves without
                // calling it again.
                if (interrupted.value) {
                    // Coroutine was already finished by the interruptAction.
                    yield break;
                }
            } while (TimeUtils.GetCurrentUnixTimestampSeconds() < endTime);
            // Set before the callback so a later interruptAction call does nothing instead of
            // calling done a second time.
            finished.value = true;
            callback();
        }

        private static IEnumerator EmptyCoroutine() {
            yield break;
        }


        #endregion

        #region Timeouts

        /// <summary>
        /// Races task against a real-time timer. If the timer ends first, task itself is failed
        /// with DeadlineExceededException, which the callback below passes on to the wrapper; if
        /// task completes first, the timer is interrupted and the wrapper takes task's outcome.
        /// </summary>
        public static CoroutineTask<TResult> WithDeadline<TResult>(CoroutineTask<TResult> task, Deadline deadline) {
            Action cancelTimer;
            CoroutineTask<TResult> wrapper = new CoroutineTask<TResult>();
            // Cancel this timer once the task completes.
            CoroutineTask timer = CoroutineTask.InterruptableRealTimeDelay(deadline.timeLeft, out cancelTimer);
            timer.WhenSucceeded(() => {
                if (!task.hasCompleted) {
                    task._CompleteWithFailure(new DeadlineExceededException());
                }
            });
            task.WhenComplete(
                result => {
                    cancelTimer();
                    wrapper._CompleteSuccessfully(result);
                },
                exception => {
                    cancelTimer();
                    wrapper._CompleteWithFailure(exception);
                }
            );
            return wrapper;
        }

        #endregion

        #region Event Joiners

        /// <summary>
        /// Fails as soon as any task fails, without waiting for the rest; otherwise succeeds with
        /// results in the same order as tasks, whatever order they finish in. An empty call
        /// completes at once with an empty array.
        /// </summary>
        public static CoroutineTask<TResult[]> AwaitAll<TResult>(params CoroutineTask<TResult>[] tasks) {
            CoroutineTask<TResult[]> combinedTask = new CoroutineTask<TResult[]>();
            TResult[] results = new TResult[tasks.Length];
            bool failed = false;
            int tasksRemaining = tasks.Length;
            if (tasksRemaining == 0) {
                combinedTask._CompleteSuccessfully(results);
            }
            for (int i = 0; i < tasks.Length; i++) {
                // A fresh copy each iteration, so each callback writes its own slot of results
                // rather than sharing the loop variable.
                int taskIndex = i;
                tasks[i].WhenComplete(
                    result => {
                        results[taskIndex] = result;
                        if (!failed) {
                            tasksRemaining--;
                            if (tasksRemaining == 0) {
                                combinedTask._CompleteSuccessfully(results);
                            }
                        }
                    },
                    exception => {
                        tasksRemaining--;
                        if (!failed) {
                            failed = true;
                            combinedTask._CompleteWithFailure(exception);
                        } else {
                            // Ignore exceptions after the first failed task.
                        }
                    }
                );
            }
            return combinedTask;
        }

        /// <summary>
        /// Unlike the typed form, this waits for every task to finish, then fails with the earliest
        /// reported exception or succeeds if none failed. With two tasks where the first fails and
        /// the second later succeeds, the combined task fails with the first one's exception only
        /// after the second completes.
        /// </summary>
        public static CoroutineTask AwaitAll(params CoroutineTask[] tasks) {
            CoroutineTask combinedTask = new CoroutineTask();
            Exception firstException = null;
            int tasksRemaining = tasks.Length;
            Action maybeDone = () => {
                if (tasksRemaining == 0) {
                    if (firstException == null) {
                        combinedTask._CompleteSuccessfully();
                    } else {
                        combinedTask._CompleteWithFailure(firstException);
                    }
                }
            };
            maybeDone(); // completes at once when there are no tasks
            foreach (CoroutineTask task in tasks) {
                task.WhenComplete(
                    () => {
                        tasksRemaining--;
                        maybeDone();
                    },
                    exception => {
                        if (firstException == null) {
                            firstException = exception;
                        }
                        tasksRemaining--;
                        maybeDone();
                    }
                );
            }
            return combinedTask;
        }

        #endregion
    }

    #region Exceptions

    /// <summary>
    /// Put into a task by WithDeadline when its timer ends before the task does.
    /// </summary>
    public class DeadlineExceededException : Exception {
        public DeadlineExceededException() : base("deadline exceeded") {}

        public DeadlineExceededException(string message) : base(message) {}
    }

    #endregion
}
