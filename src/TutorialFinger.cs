/*
 * Scripts a tutorial pointer as a queue of steps (place, fade in, fade out, wait, move, run an
 * action) that CoroutineQueue carries out in the order they were enqueued. Positions are given for
 * the fingertip and shifted by tipOffset to place the transform. ClearAndHide cancels pending
 * steps, makes the finger invisible and bumps queueGeneration, so a move already in progress stops
 * on its next frame.
 */
using UnityEngine;
using System;
using System.Collections;
using Ralbevel;


public class TutorialFinger : MonoBehaviour {
    private CoroutineQueue animQueue = new CoroutineQueue();
    
    /// <summary>
    /// Counter that ClearAndHide increments. MoveCoroutine captures it at start and stops as soon
    /// as it differs.
    /// </summary>
    ulong queueGeneration = 0;
    
    // The offset from the transform's origin to the tip of the finger. Positioning updates are made accordingly.
    static readonly Vector2 tipOffset = new Vector3(1.2f, -1.7f, 0f);

    private MeshRenderer meshRenderer {
        get {
            return GetComponent<MeshRenderer>();    //throwaway value, GetComponent is cheap anyway
        }
    }
    
    public bool isAnimQueueEmpty {
        get {
            // True when the queue is not running, which callers read as every enqueued step having
            // finished.
            return !animQueue.isRunning;
        }
    }

    // Stops animations, hides the finger and resets so it can be animated from scratch.
    public void ClearAndHide() {
        // Cancel any animations we have going and clear them from the queue
        animQueue.CancelAllPending();

        if (meshRenderer != null) {
            meshRenderer.enabled = false;
        }

        // Bumping the generation makes any running MoveCoroutine leave its loop on its next frame.
        queueGeneration++;

        // Make the finger invisible too
        Color color = meshRenderer.material.color;
        // Alpha is zeroed so the next EnqueueShow fades in from fully transparent.
        color.a = 0f;
        meshRenderer.material.color = color;
    }

    // Immediately sets the position of the fingertip.
    public void EnqueueSetPosition(Vector2 pos) {
        // pos names the fingertip. For example, pos (0,0) puts the transform at (1.2,-1.7), and z
        // becomes 0 through the Vector2 conversion.
        animQueue.EnqueueSync(() => {transform.position = pos + tipOffset;});
    }

    // Enables the visibility of the finger, but does not animate the alpha.
    public void EnqueueShow() {
        animQueue.EnqueueAsync(() => {
            // The renderer is enabled before the fade starts, so the rising alpha is visible.
            meshRenderer.enabled = true;
            return CoroutineTask.Start(() => {
                return FadeAlpha(1f);
            });
        });
    }

    // Fades out the finger and then sets visible = false
    public void EnqueueHide() {
        animQueue.EnqueueAsync(() => {
            return CoroutineTask.Start(() => {
                return FadeAlpha(0f);
            }).AndThen(() => {
                // The renderer is disabled only after the alpha has reached 0.
                meshRenderer.enabled = false;
            });
        });
    }

    // Used by EnqueueShow/EnqueueHide to animate the alpha.
    private IEnumerator FadeAlpha(float targetAlpha) {
        // Alpha changes by 7 per second, so a full fade between 0 and 1 takes about 1/7 s, roughly
        // 0.14 s.
        const float fadeSpeed = 7f;

        Color color = meshRenderer.material.color;
        bool increase = color.a < targetAlpha;
        float direction = increase? 1f : -1f;

        // If the alpha already equals the target, the loop never runs. Clamp01 keeps each step
        // inside 0 to 1, so fades to 0 or 1 end exactly on the target.
        while (increase? color.a < targetAlpha : color.a > targetAlpha) {
            color = meshRenderer.material.color;
            color.a = Mathf.Clamp01(color.a + direction * Time.deltaTime * fadeSpeed);
            meshRenderer.material.color = color;
            yield return new WaitForEndOfFrame();
        }
    }

    // Wait a certain amount of time.
    public void EnqueueWait(float time) {
        animQueue.EnqueueAsync(() => {
            return CoroutineTask.GameTimeDelay(time);
        });
    }

    // Move the finger to "destination" (linearly) within "duration" seconds.
    public void EnqueueMove(Vector2 destination, float duration) {
        animQueue.EnqueueAsync(() => {
            return CoroutineTask.Start(() => {
                return MoveCoroutine(destination, duration);
            });
        });
    }

    // Used by EnqueueMove
    private IEnumerator MoveCoroutine(Vector2 destination, float duration) {
        ulong thisGeneration = queueGeneration;
        
        // The start is the transform's current position, which already includes tipOffset, so only
        // the destination needs the offset added.
        Vector2 start = transform.position;
        destination += tipOffset; // compute position from fingertip
        float startTime = Time.time;
        // Ends after duration seconds or when ClearAndHide changes the generation. With duration
        // 0.5, after 0.25 s the finger is halfway, and with duration 0 or less the body never
        // runs; unless cleared, the finger then rests on the destination.
        while (Time.time < startTime + duration && queueGeneration == thisGeneration) {
            transform.position = Vector2.Lerp(start, destination, (Time.time - startTime) / duration);
            yield return new WaitForEndOfFrame();
        }
        if (queueGeneration == thisGeneration) {
            transform.position = destination;
        }
    }

    // Enqueue an invocation of an arbitrary action.
    public void EnqueueAction(Action action) {
        // Queued like the other steps instead of being invoked immediately.
        animQueue.EnqueueSync(action);
    }
}
