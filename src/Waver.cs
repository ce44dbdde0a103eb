/*
 * Bobs the object up and down with a speed, cycle rate and phase chosen at random for each
 * instance in Start.
 */
using UnityEngine;

public class Waver : MonoBehaviour
{
    float sSpeed;
    public float maxSpeed;
    public float minSpeed;
    public float maxCycleSpeed;
    public float minCycleSpeed;
    float sCycleSpeed;
    float startPos;
	// Use this for initialization
	void Start () {
        sSpeed = UnityEngine.Random.Range(minSpeed, maxSpeed);
        sCycleSpeed = UnityEngine.Random.Range(minCycleSpeed, maxCycleSpeed);
        // The integer overload, so the phase is a whole number from 0 to 9.
        startPos = UnityEngine.Random.Range(0, 10);
	}
	
	// Update is called once per frame
	void Update () {
        float step = sSpeed * Time.deltaTime;
        // Scaling each step by a sine makes the velocity oscillate, so the object swings around
        // its start instead of drifting.
        step *= Mathf.Sin(Time.time * sCycleSpeed + startPos);
        transform.Translate(0, step, 0);
	}
}
