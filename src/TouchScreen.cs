/*
 * Each frame, reads the current touch and casts a ray from the camera through it into one physics
 * layer. The hit point goes to the letter spawner, which finds the nearest letter button, and that
 * button is told the touch began, moved or ended, depending on the phase and distance thresholds.
 * While a touch is active it also rewrites the shared CurrentGame.currentLetter.
 */
using UnityEngine;

public class TouchScreen : MonoBehaviour {

	public Camera mainCamera;
	public LetterSpawner letterSpawner;
	RaycastHit hit = new RaycastHit();
	Vector3 touchStartPosition;

	// touch must occur within this distance of a letter in order to be processed
	const float maxDistanceOnFirst = 1.33f;
	const float maxDistanceOnContinue = 0.75f;
	/// <summary>
	/// Bit mask that selects only physics layer 13 for the raycast.
	/// </summary>
	const int touchLayer = 1 <<13;

	
	void Update () {
		TouchEvent touch = InputManager.instance.CurrentTouch();
		
		if (touch.IsTouching()) {
			CurrentGame.currentLetter = null;	//	clear "current letter" prior to determining actual current letter
			
            if (touch.phase == TouchEvent.Phase.Ended) {
                LetterButton.OnTouchEnd();
            } else {
    			// Only hits within 100 units of the camera on the masked layer count, and a touch
    			// that hits nothing is ignored for this frame.
    			if (Physics.Raycast(mainCamera.ScreenPointToRay(touch.position), out hit, 100, touchLayer)) {
			    	ClosestLetter closest = letterSpawner.GetClosestLetterButton(hit.point);
			    	
			    	if (closest != null && closest.IsValid()) {
				    	if (touch.phase == TouchEvent.Phase.Began) {
						    if (closest.distance < maxDistanceOnFirst){
						        closest.letterButton.OnTouchBegin();
						    }
					    } else if (touch.phase == TouchEvent.Phase.Ongoing) {
						    // The wide radius only marks the hovered letter, while the tighter one
						    // also reports it as touched. For example, at distance 1.0 the letter
						    // becomes currentLetter but OnTouching is not called.
						    if (closest.distance < maxDistanceOnFirst){
							    CurrentGame.currentLetter = closest.letterButton;
						    }
						    if (closest.distance < maxDistanceOnContinue) {
						    	closest.letterButton.OnTouching();
						    }
					    }
				    } 
				}
            }
		}
	}
	
	/// <summary>
	/// Pairs a letter button with its distance from the touch point. The parameterless constructor
	/// leaves the button null, which IsValid treats as no letter found.
	/// </summary>
	public class ClosestLetter {
		public LetterButton letterButton;
		public float distance;
	
		public ClosestLetter() {
			letterButton = null;
			distance = 0;
		}
	
		public ClosestLetter(LetterButton letterButton, float distance) {
			this.letterButton = letterButton;
			this.distance = distance;
		}
	
		public bool IsValid() {
			return letterButton != null;
		}
	
	}
}
