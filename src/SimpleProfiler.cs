using Ralbevel;
using UnityEngine;

// Logs how long each step of a sequence took, counted from the profiler's creation.
public class SimpleProfiler
{
	private readonly float startTime = Time.realtimeSinceStartup;

	public void LogTimeNow( string what )
	{
		Debug.Log( "[Profiler] " + what + " at " + ( Time.realtimeSinceStartup - startTime ).ToString( "F3" ) + " s" );
	}

	public CoroutineTask LogTimeWhenCompleted( string what, CoroutineTask task )
	{
		task.WhenSucceededOrFailed( () => LogTimeNow( what ) );
		return task;
	}
}
