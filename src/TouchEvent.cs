/*
 * Holds one touch sample (time, phase, screen position and per-frame movement), which can be
 * copied field by field into another instance and reset to an idle state.
 */
using UnityEngine;
using System;

// A very lightweight bag of properties holding all the data about a touch event.
// We have a pool with a pre-allocated instance of this, so we don't need to
// create new objects to store data about every touch, every frame.
public class TouchEvent : ICopyable {
	public enum Phase { Began, Ongoing, Ended, None }
	
	public float time;
	public TouchEvent.Phase phase = Phase.None;
	public Vector2 position = Vector2.zero;
	public Vector2 deltaPosition = Vector2.zero;

	/// <summary>
	/// Copies all four fields into target. A null target throws NullReferenceException, and any
	/// non-TouchEvent target throws ArgumentException.
	/// </summary>
	public void CopyTo(object target) {
		if (target == null) {
			throw new System.NullReferenceException("Copy target is null");
		}
		
		TouchEvent t = target as TouchEvent;
		if (t != null) {
			t.phase = phase;
			t.position = position;
			t.deltaPosition = deltaPosition;
			t.time = time;
			return;
		} else {
			throw new ArgumentException("Target is not TouchEvent");
		}
	}

	/// <summary>
	/// Every phase except None counts as touching, including Ended, so callers see the frame where
	/// the touch ends.
	/// </summary>
	public bool IsTouching() {
		return phase != Phase.None;
	}

	/// <summary>
	/// Returns to the idle state, which IsTouching reports as false.
	/// </summary>
	public void Reset() {
		phase = Phase.None;
		position = Vector2.zero;
		deltaPosition = Vector2.zero;
		time = 0.0f;
	}


	public override string ToString() {
		return "[TouchEvent " + time + " " + phase.ToString() + "]";
	}
}
