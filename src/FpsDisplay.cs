/*
 * Shows a frame rate on the attached TextMesh. Update counts frames and sums their durations, and
 * every half second or so it writes the average and restarts both counters.
 */
using UnityEngine;

public class FpsDisplay : MonoBehaviour
{
	private UnityEngine.TextMesh textMesh;
	private float updateInterval = 0.5f; // How often to update, in seconds
	private float timePassed;
	private int count;   
	
	// Use this for initialization
	void Start()
	{
		textMesh = this.GetComponent<UnityEngine.TextMesh>();
	}
	
	// Update is called once per frame
	void Update()
	{
		count++;
		timePassed += Time.deltaTime;
		if (timePassed >= updateInterval)
		{     
			// The average is truncated to an int. For example, 31 frames over 0.516 seconds gives
			// 60.07, which is shown as 60.
			textMesh.text = ((int)(((float)count / timePassed))).ToString();
			timePassed = 0;
			count = 0;
		}
	}
}
