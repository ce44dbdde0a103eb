/*
 * While its collider is held, converts the pointer each frame from viewport coordinates to world
 * units centred on the orthographic camera and asks the NextBlockIndicator to move to that x.
 */
using UnityEngine;

public class TouchMovable : MonoBehaviour
{
    public NextBlockIndicator nextBlockIndicator;
    bool heldDown = false;
    public Camera mainCamera;

    void OnMouseDown()
     {
 	   heldDown = true;
	   var position = (Vector2)mainCamera.ScreenToViewportPoint(Input.mousePosition);
	   float viewportHeight = mainCamera.orthographicSize * 2;
	   float viewportWidth = mainCamera.orthographicSize * 2 * mainCamera.aspect;
	   // Example: orthographicSize 5 and aspect 1.6 give width 16; viewport x 0.75 maps to 0.75*16
	   // - 8 = 4.
	   position.x = position.x * viewportWidth - viewportWidth / 2;
	   position.y = position.y * viewportHeight - viewportHeight / 2;
     }

   void OnMouseUp()
   {
   	   heldDown = false;
   }

   void Update()
   {
   		if(heldDown)
   		{

           var position = (Vector2)mainCamera.ScreenToViewportPoint(Input.mousePosition);
           float viewportHeight = mainCamera.orthographicSize * 2;
           float viewportWidth = mainCamera.orthographicSize * 2 * mainCamera.aspect;
           position.x = position.x * viewportWidth - viewportWidth / 2;
           position.y = position.y * viewportHeight - viewportHeight / 2;

           if (nextBlockIndicator != null)
           {
               nextBlockIndicator.TryToMove(position.x);
           }
   		}
   }
}
