using UnityEngine;

// A bar whose fill grows from nothing (progress 0) to its full width (progress 1).
public class ProgressBar : MonoBehaviour
{
	public Transform fill;

	private float currentProgress;

	public float progress
	{
		get { return currentProgress; }
		set
		{
			currentProgress = Mathf.Clamp01(value);
			Vector3 scale = fill.localScale;
			fill.localScale = new Vector3(currentProgress, scale.y, scale.z);
		}
	}
}
