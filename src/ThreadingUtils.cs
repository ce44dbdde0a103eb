/*
 * Converts a thread-pool Task into a CoroutineTask by settling a Promise from the task's
 * continuation.
 */
using System.Threading.Tasks;
using Ralbevel;

public static class ThreadingUtils
{
	public static CoroutineTask<TResult> ThreadBasedTaskToCoroutineTask<TResult> (Task<TResult> threadTask)
	{
		Promise<TResult> promise = new Promise<TResult> ();
		threadTask.ContinueWith ((Task<TResult> completedTask) => {
			// The continuation may run on another thread, so the promise is settled through
			// CoroutineRunner's queue. A single inner exception is unwrapped from the
			// AggregateException; otherwise the aggregate itself is passed on.
			CoroutineRunner.instance.EnqueueFromOtherThread (() => {
				if (completedTask.IsCanceled) {
					promise.Fail (new System.Exception ("cancelled"));
				} else if (completedTask.IsFaulted) {
					if (completedTask.Exception != null) {
						System.AggregateException ae = completedTask.Exception;
						if (ae.InnerExceptions.Count == 1) {
							promise.Fail (ae.InnerExceptions [0]);
							return;
						}
					}
					promise.Fail (completedTask.Exception);
				} else {
					promise.Fulfill (completedTask.Result);
				}
			});
		});

		return promise.task;
	}
}
