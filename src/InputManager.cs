/*
 * Samples the first touch once per frame and keeps a short history of TouchEvents, so callers can
 * read the current touch, where it began and its recent velocity. ProcessInput maps Unity touch
 * phases to Began, Ongoing and Ended. It creates an Ended event when a touch vanishes without one,
 * and it keeps only the last half second of events. The instance property creates the object on
 * first use if none exists in the scene.
 */
using UnityEngine;
using Ralbevel;
using System;

public class InputManager : MonoBehaviour {

	private static InputManager _instance = null;
	
	CleanList<TouchEvent> touchEvents = new CleanList<TouchEvent>(300);

	TouchEvent startEvent = new TouchEvent();
	TouchEvent emptyEvent = new TouchEvent();
	TouchEvent newEvent = new TouchEvent();

	float momentumTime = 0.1f;

	public static InputManager instance
	{
		get
		{
			if (_instance == null){
				GameObject go = new GameObject("InputManager");
				_instance = go.AddComponent<InputManager>();
			}
			return _instance;
		}
	}

	void Awake() {
		if (_instance != null && _instance != this) {
			Debug.LogWarning("InputManager already exists, destroying this one");
			Destroy(gameObject);
		}
		else if (_instance == null)
		{
			_instance = this;
		}
	}    

	public string ListDebugStatus() {
		return touchEvents.Status();
	}

	void Update() {
		ProcessInput();
	}

	/// An empty event is returned when there are no touch events
	public TouchEvent CurrentTouch() {
				
		if (touchEvents.Count == 0) {
			// Avoid returning null at all costs
			return emptyEvent;
		}

		return touchEvents.Last.Value;
	}

	public Vector2 CurrentMomentum() {

		if (touchEvents.Count == 0 || !CurrentTouch().IsTouching()) {
			return Vector2.zero;
		}

		TouchEvent current = CurrentTouch();
		// Walks back from the newest event to the first one that is older than 0.1 s, is the
		// touch's Began event, or is the oldest one stored. The velocity is the position change
		// divided by the elapsed time. For example, a newest event at x 300 and t 2.00 and a found
		// event at x 270 and t 1.88 give 30 / 0.12 = 250 units per second.
		float oldestMomentTime = current.time - momentumTime;
		float deltaTime = 0;
		TouchEvent e = null;		
		if (touchEvents.Last != touchEvents.First) { // need at least two points to compare with
			ListNode<TouchEvent> node = touchEvents.Last;
			do {
				node = node.Previous;
				if (node.Value.time < oldestMomentTime || node.Value.phase == TouchEvent.Phase.Began || node == touchEvents.First) {
					e = node.Value;
					break;
				}
			} while (node != touchEvents.First);
		}
		if (e == null) {
			e = current;
		}
				
		deltaTime = current.time - e.time;

		if (deltaTime == 0) {
			deltaTime = 0.001f; // Avoid divide by zero
		}
		
		return (current.position - e.position) / deltaTime;
	}

	/// An empty event is returned when there are no touch events
	public TouchEvent TouchStart() {

		if (touchEvents.Count == 0) {
			// Avoid returning null at all costs
			return emptyEvent;
		}

		// startEvent holds a copy of the last Began event, even after that event has aged out of
		// the half-second history.
		return startEvent;
	}

	void ProcessInput() {

        TouchEvent touchToAdd = newEvent;
        TouchEvent prevTouch = CurrentTouch();

		if (Input.touchCount > 0) {
			Touch currentTouchEvent = Input.GetTouch(0);
			if (currentTouchEvent.phase == TouchPhase.Began) {
                touchToAdd.phase = TouchEvent.Phase.Began;
			}
			else if (currentTouchEvent.phase == TouchPhase.Moved || currentTouchEvent.phase == TouchPhase.Stationary) {
                touchToAdd.phase = TouchEvent.Phase.Ongoing;
			}
			else if (currentTouchEvent.phase == TouchPhase.Canceled || currentTouchEvent.phase == TouchPhase.Ended) {
                touchToAdd.phase = TouchEvent.Phase.Ended;
			}

            touchToAdd.position = currentTouchEvent.position;
		}
        else if (prevTouch.IsTouching()) { // avoid getting stuck when missing ending touch
			if (prevTouch.phase == TouchEvent.Phase.Ended) {
                touchToAdd.phase = TouchEvent.Phase.None;
			}
			else {
                touchToAdd.phase = TouchEvent.Phase.Ended;
			}
		}

        if (prevTouch.IsTouching() && touchToAdd.IsTouching()) {
            touchToAdd.deltaPosition = touchToAdd.position - prevTouch.position;
		}

        // Frames where both the previous and the new phase are None are not recorded.
        if (prevTouch.phase != TouchEvent.Phase.None || touchToAdd.phase != TouchEvent.Phase.None) { // save up to a few of the last events
            if (touchToAdd.phase == TouchEvent.Phase.Began) {
                touchToAdd.CopyTo(startEvent);
			}
            touchToAdd.time = Time.time;
            touchEvents.AddLast(touchToAdd);
            // Removes events more than 0.5 s older than the new one. The new event itself is never
            // removed, so First is never null in this loop.
            while (touchEvents.First.Value.time < touchToAdd.time - 0.5f) {
				touchEvents.RemoveFirst();
			}
		}
		
		newEvent.Reset();
	}


}
