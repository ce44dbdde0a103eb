/*
 * Static helper whose Pause method has an empty body and returns at once.
 */
using UnityEngine;

public static class DebugTools
{
	public static void Pause()
	{
	}
}
