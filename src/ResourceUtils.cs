/*
 * Wraps Resources.LoadAsync in a CoroutineTask that completes with the loaded asset, or with null
 * when nothing of type T exists at the path.
 */
using Ralbevel;
using System;
using System.Collections;
using UnityEngine;

public static class ResourceUtils
{
	public static CoroutineTask<T> LoadAsync<T> (string path) where T:UnityEngine.Object
	{
		return CoroutineTask.Start<T> (delegate(System.Action<T> done) {
			return LoadAsyncCoroutine<T> (path, done);
		});
	}

	private static IEnumerator LoadAsyncCoroutine<T> (string path, System.Action<T> done) where T:UnityEngine.Object
	{
		ResourceRequest request = Resources.LoadAsync<T> (path);
		while (!request.isDone) {
			yield return request;
		}

		done ((T)request.asset);
	}
}
