/*
 * Holds the outcome of an asynchronous operation that finishes once, either with a value or with
 * an exception, and lets callers react to it or build new tasks from it. Completion comes only
 * through _CompleteSuccessfully or _CompleteWithFailure, for instance from Promise: they store the
 * outcome, run the callbacks waiting in the lists, then drop the lists. Chaining methods such as
 * Transform, AndThen, Catch and their Async forms each make a fresh task, register on this one
 * with WhenComplete, and complete the fresh task from those callbacks. In this way a failure
 * passes down a chain until a Catch turns it into a value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Use this class instead of an `IEnumerator` for asynchronous functions which return a value. It
// is useful for referring to updates in the state of an asynchronous (coroutine-based) task.
//
// You might be familiar with `Task` in .NET 4. This class is similar to it.
namespace Ralbevel
{
	[MustUse] // Forces you to use the results of the function this is returned from
	public class CoroutineTask<TResult>
    {
	    /// <summary>
	    /// result means something only after a successful completion, and a non-null exception
	    /// marks failure; hasFailed and hasSucceeded are derived from these fields rather than
	    /// stored.
	    /// </summary>
	    private TResult result;
	    private Exception exception;

	    // Callbacks for reactively adding actions. If the task is completed when `When*` is
	    // called, then the action is called immediately.
	    private List<Action<TResult>> successCallbacks = new List<Action<TResult>>();
	    /// <summary>
	    /// Both lists are set to null once the task completes. The When methods add to them only
	    /// while hasCompleted is false, so they never touch a null list.
	    /// </summary>
	    private List<Action<Exception>> failureCallbacks = new List<Action<Exception>>();
	    
	    /// <summary>
	    /// Internal, so tasks are made by code in this assembly, such as Promise and the chaining
	    /// methods below.
	    /// </summary>
	    internal CoroutineTask() {}

        // True as soon as an internal coroutine (possibly empty) has finished executing.
	    // Consumers of this task may be informed on success via callback added via `WhenComplete`.
	    public bool hasCompleted { get; private set; }

	    // True as soon as the task has ended with an error.
	    // Consumers of this task may be informed with the exception via a callback to `WhenFailed`.
	    public bool hasFailed {
	        get { return exception != null; }
	    }

	    // True as soon as the task has ended successfully.
	    // Consumers of this task may be informed with the value via a callback to `WhenSucceeded`.
	    public bool hasSucceeded {
	        get { return hasCompleted && exception == null; }
	    }

	    /// <summary>
	    /// When the task failed, this throws the stored exception itself, so the caller gets the
	    /// same error that a failure callback would receive.
	    /// </summary>
	    public TResult GetValueAssumingReady() {
	        if (!hasCompleted) {
	            throw new System.Exception(
	                "CoroutineTask has not yet completed. Your code should check isCompleted first, " +
	                "or use callbacks.");
	        }
	        if (exception != null) {
	            throw exception;
	        }
	        return result;
	    }

	    public System.Exception GetExceptionAssumingFailed() {
	        if (!hasFailed) {
	            throw new System.Exception(
	                "CoroutineTask has not failed. Your code should check isFailed first, " +
	                "or use callbacks.");
	        }
	        return exception;
	    }
		
		public override string ToString()
        {
			if (hasSucceeded)
            {
				return "CoroutineTask<" + typeof(TResult).Name + ">(result=" + result + ")";
			}
			else if (hasFailed)
            {
				return "CoroutineTask<" + typeof(TResult).Name + ">(exception=" + exception.ToString() + ")";
			}
			else {
				return "CoroutineTask<" + typeof(TResult).Name + ">([in progress])";
			}
		}

	    /// <summary>
	    /// If the task has already failed, onSuccess is neither run nor kept, so it never runs;
	    /// WhenFailed behaves the same way for a task that has already succeeded.
	    /// </summary>
	    public void WhenSucceeded(Action<TResult> onSuccess)
        {
	        if (hasSucceeded)
            {
	            onSuccess(result);
	        }
            else if (!hasCompleted) {
	            successCallbacks.Add(onSuccess);
	        }
	    }

	    public void WhenFailed(Action<Exception> onFailure)
        {
	        if (hasFailed) {
	            onFailure(exception);
	        }
            else if (!hasCompleted) {
	            failureCallbacks.Add(onFailure);
	        }
	    }

	    /// <summary>
	    /// Exactly one of the two actions runs, once, either now or at completion.
	    /// </summary>
	    public void WhenComplete(Action<TResult> onSuccess, Action<Exception> onFailure)
        {
	        WhenSucceeded(onSuccess);
	        WhenFailed(onFailure);
	    }

	    public void WhenSucceededOrFailed(Action onSuccessOrFailure)
        {
	        // Both the value and the exception are discarded; the action learns only that the task
	        // ended.
	        WhenComplete(_ => onSuccessOrFailure(), _ => onSuccessOrFailure());
	    }

		// Execute an effect without changing the task.
	    public CoroutineTask<TResult> Tap(Action<TResult> onSuccess, Action<Exception> onFailure)
        {
	        // On failure, onFailure runs and the rethrow keeps the Catch task failed, so Transform
	        // passes that failure on without calling onSuccess. On success, Catch passes the value
	        // through and onSuccess sees it, so the outcome is unchanged either way.
	        return
	            Catch(e => {
		                onFailure(e);
		                throw e;
	            })
	            .Transform(result => {
		                onSuccess(result);
		                return result;
	            });
	    }

		// Execute an effect without changing the task.
	    public CoroutineTask<TResult> Tap(Action onSuccessOrFailure)
        {
	        return
	            Catch(e => {
		                onSuccessOrFailure();
		                throw e;
	            })
	            .Transform(result => {
		                onSuccessOrFailure();
		                return result;
	            });
	    }
		
		/// <summary>
		/// Unlike Tap, a failure passes through without any action running. If action throws, the
		/// returned task fails with that exception instead of holding the result.
		/// </summary>
		public CoroutineTask<TResult> TapIfSuccessful(Action<TResult> action)
		{
			return Transform(result => {
				action(result);
				return result;
			});
		}

		// Creates a task which can be completed when the action here has completed.
	    public CoroutineTask AndThen(Action<TResult> action)
        {
	        // The new task succeeds after action returns and fails with whatever action throws. If
	        // this task fails, the new task fails with the same exception and action never runs.
	        var task = new CoroutineTask();
	        WhenComplete(
	            result => {
		                try {
		                    action(result);
		                    task._CompleteSuccessfully();
		                }
                        catch (System.Exception ex) {
		                    task._CompleteWithFailure(ex);
		                }
	            },
	            e => task._CompleteWithFailure(e));
	        return task;
	    }

	    public CoroutineTask<TResult2> Transform<TResult2>(Func<TResult, TResult2> f)
        {
	        var task = new CoroutineTask<TResult2>();
	        // Exceptions from f are caught into the new task, so a throwing step becomes a failure
	        // further down the chain instead of escaping into the completion loop.
	        WhenComplete(
	            result => {
		                try {
		                    task._CompleteSuccessfully(f(result));
		                }
                        catch (Exception ex) {
		                    task._CompleteWithFailure(ex);
		                }
	            },
	            e => task._CompleteWithFailure(e));
	        return task;
	    }

	    public CoroutineTask AndThenAsync(Func<TResult, CoroutineTask> f)
        {
	        var task = new CoroutineTask();
	        WhenComplete(
	            result => {
                    CoroutineTask newTask;
	                // Calling f is guarded on its own: if f throws, the outer task fails at once
	                // and no inner task is awaited. Otherwise the outer task finishes only when
	                // the inner one does.
	                try {
	                    newTask = f(result);
	                }
                    catch (Exception ex) {
	                    task._CompleteWithFailure(ex);
	                    return;
	                }
	                newTask.WhenComplete(
	                    task._CompleteSuccessfully,
	                    task._CompleteWithFailure);
	            },
	            task._CompleteWithFailure);
	        return task;
	    }

	    public CoroutineTask<TResult2> TransformAsync<TResult2>(Func<TResult, CoroutineTask<TResult2>> f)
        {
	        var task = new CoroutineTask<TResult2>();
	        WhenComplete(
	            result => {
	                CoroutineTask<TResult2> newTask;
	                try {
	                    newTask = f(result);
	                }
	                catch (Exception ex) {
	                    task._CompleteWithFailure(ex);
	                    return;
	                }
	                // The returned task carries the inner task's value or error, not the inner
	                // task itself.
	                newTask.WhenComplete(
	                    result2 => task._CompleteSuccessfully(result2),
	                    e2 => task._CompleteWithFailure(e2));
	            },
	            e => task._CompleteWithFailure(e));
	        return task;
	    }

	    /// <summary>
	    /// A success passes through unchanged. On failure, f turns the exception into a value, so
	    /// Catch(e =&gt; 0) on a failed task yields 0. A rethrow from f, as in Tap and
	    /// LogAndRethrowException, keeps the task failed.
	    /// </summary>
	    public CoroutineTask<TResult> Catch(Func<Exception, TResult> f)
        {
	        var task = new CoroutineTask<TResult>();
	        WhenComplete(
	            result => task._CompleteSuccessfully(result),
	            exception => {
	                try {
	                    task._CompleteSuccessfully(f(exception));
	                }
	                catch (Exception ex) {
	                    task._CompleteWithFailure(ex);
	                }
	            });
	        return task;
	    }

	    public CoroutineTask<TResult> CatchAsync(Func<Exception, CoroutineTask<TResult>> f)
        {
	        var task = new CoroutineTask<TResult>();
	        WhenComplete(
	            result => task._CompleteSuccessfully(result),
	            exception => {
	                // An error from f, or from the task that f returns, becomes the new task's
	                // failure and replaces the original exception.
	                try {
	                    var newTask = f(exception);
	                    newTask.WhenComplete(
	                        result => task._CompleteSuccessfully(result),
	                        e2 => task._CompleteWithFailure(e2));
	                }
	                catch (Exception ex) {
	                    task._CompleteWithFailure(ex);
	                }
	            });
	        return task;
	    }

	    public CoroutineTask<Attempt<TResult>> ToAttempt()
        {
	        // Transform wraps a value as a successful Attempt, and Catch turns an exception into a
	        // failed Attempt. So the returned task succeeds in either case, carrying the outcome
	        // as its value.
	        return
	            Transform(Attempt.Successful<TResult>)
	                .Catch(Attempt.Failed<TResult>);
	    }

	    public CoroutineTask IgnoreValue()
        {
	        // Keeps success or failure but drops the value.
	        var task = new CoroutineTask();
	        WhenComplete(
	            result => task._CompleteSuccessfully(),
	            task._CompleteWithFailure);
	        return task;
	    }

	    public CoroutineTask AfterSuccessOrFailure(Action action)
        {
	        var task = new CoroutineTask();
	        // The new task's outcome depends only on action: a failed source followed by an action
	        // that returns gives a successful task.
	        WhenSucceededOrFailed(() => {
	            try {
	                action();
	                task._CompleteSuccessfully();
	            }
                catch (Exception ex) {
	                task._CompleteWithFailure(ex);
	            }
	        });
	        return task;
	    }

	    public CoroutineTask<TResult2> AfterSuccessOrFailure<TResult2>(Func<TResult2> action)
        {
	        var task = new CoroutineTask<TResult2>();
	        WhenSucceededOrFailed(() => {
	            try {
	                task._CompleteSuccessfully(action());
	            }
                catch (Exception ex) {
	                task._CompleteWithFailure(ex);
	            }
	        });
	        return task;
	    }

	    public CoroutineTask<TResult2> AfterSuccessOrFailureAsync<TResult2>(Func<CoroutineTask<TResult2>> factory)
        {
	        var task = new CoroutineTask<TResult2>();
	        // The factory runs whatever this task's outcome was, and the new task then follows the
	        // task the factory returns.
	        WhenSucceededOrFailed(() => {
	            try {
	                var newTask = factory();
	                newTask.WhenComplete(task._CompleteSuccessfully, task._CompleteWithFailure);
	            }
                catch (Exception ex) {
	                task._CompleteWithFailure(ex);
	            }
	        });
	        return task;
	    }

	    public CoroutineTask<TResult> LogAndRethrowException(string doingWhat)
        {
	        // The error is logged, then rethrown, so the returned task still fails with it.
	        return Catch(e => {
	            Debug.LogError("Error " + doingWhat + ": " + e);
	            throw e;
	        });
	    }

	    public void LogException(string doingWhat)
        {
	        // The derived task is dropped, but Catch has already registered its callbacks on this
	        // task, so the error is still logged when this task fails.
	        LogAndRethrowException(doingWhat);
	    }
		
		internal void _CompleteSuccessfully(TResult result)
        {
			// A second completion of either kind throws here and leaves the first outcome
			// untouched.
			if (hasCompleted)
            {
				throw new Exception("Already completed");
			}
			// The outcome is stored and hasCompleted is set before any callback runs. A callback
			// that adds another callback through WhenSucceeded therefore gets it called at once,
			// rather than changing the list while the list is being iterated.
			this.result = result;
			hasCompleted = true;
			foreach (var callback in successCallbacks)
			{
				// Each callback is guarded: one that throws is logged, the rest still run, and the
				// exception never reaches whoever completed the task.
				try
				{
					callback(result);
				}
				catch (Exception ex)
				{
					Debug.LogError("CoroutineTask success callback threw an exception: " + ex);
				}
			}
			CallbacksNoLongerNeeded();
		}
		
		/// <summary>
		/// Mirrors _CompleteSuccessfully: the same single-completion check, the same ordering and
		/// the same guarded callbacks, but for the failure list.
		/// </summary>
		internal void _CompleteWithFailure(Exception exception)
		{
			if (hasCompleted)
            {
				throw new Exception("Already completed");
			}
			this.exception = exception;
			hasCompleted = true;
			foreach (var callback in failureCallbacks)
			{
				try
				{
					callback(exception);
				}
				catch (Exception ex)
				{
					Debug.LogError("CoroutineTask failure callback threw an exception: " + ex);
				}
			}
			CallbacksNoLongerNeeded();
		}
		
		private void CallbacksNoLongerNeeded()
		{
			// Dropping the lists releases the callbacks, and whatever they capture, once they can
			// no longer run.
			successCallbacks = null;
			failureCallbacks = null;
		}
	}
}
