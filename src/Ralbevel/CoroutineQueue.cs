using System;
using System.Collections.Generic;
using UnityEngine;

// This is a helper class to make sure that whenever you asynchronously read/write to a resource,
// the tasks you add are queued, and run in sequence, without overlapping.
// Tasks can be synchronous or asynchronous. If you add a task, it will wait to be started if
// another task is running. Note that the queue will not be affected by errors.
namespace Ralbevel
{
	public class CoroutineQueue
	{
	    private Queue<Func<CoroutineTask>> tasks = new Queue<Func<CoroutineTask>>();
	    private CoroutineTask currentTask = CoroutineTask.Successful();

	    public event System.Action onLastTaskCompleted = () => {};

	    public bool isRunning {
	        get
            {
	            return tasks.Count > 0 || !currentTask.hasCompleted;
	        }
	    }

	    public int numPendingTasks {
	        get
            {
	            return tasks.Count;
	        }
	    }

	    public void EnqueueSync(System.Action syncAction)
        {
	        EnqueueAsync(() => {
	            syncAction();
	            return CoroutineTask.Successful();
	        });
	    }

	    public void EnqueueAsync(Func<CoroutineTask> taskCreator)
        {
	        if (currentTask.hasCompleted) {
	            currentTask = taskCreator().LogAndRethrowException("running queued background task");
	            currentTask.AfterSuccessOrFailure(StartNextTask);
	        }
            else {
	            tasks.Enqueue(taskCreator);
	        }
	    }

	    public void CancelAllPending()
        {
	        tasks.Clear();
	    }

	    private void StartNextTask()
        {
	        while (tasks.Count > 0)
            {
	            var factory = tasks.Dequeue();
	            try {
	                currentTask = factory().LogAndRethrowException("running queued background task");
	            }
                catch (System.Exception e) {
	                Debug.LogException(e);
	                continue; // Try the next task in the queue.
	            }
	            currentTask.AfterSuccessOrFailure(StartNextTask);
	            return;
	        }
	        // Nothing is left to start: the task that just completed was the last one, or none of
	        // the rest could be started.
	        onLastTaskCompleted.Invoke();
	    }
	}
}
