/*
 * Shows InputManager's debug status and the position of its current touch start on the attached
 * TextMesh. The text is refreshed at most once every 100 milliseconds.
 */
using UnityEngine;

public class ListStatusText : MonoBehaviour
{
	private UnityEngine.TextMesh textMesh;

	private float lastUpdate = -1f;
	private const float interval = 0.100f;

	void Start()
	{
		textMesh = this.GetComponent<UnityEngine.TextMesh>();
	}
	
	// Update is called once per frame
	void Update()
	{
		// lastUpdate starts at -1, so the first refresh happens as soon as Time.time passes -0.9,
		// which is on the first frame.
		if (textMesh != null && lastUpdate + interval < Time.time)
		{
			lastUpdate = Time.time;
			textMesh.text = InputManager.instance.ListDebugStatus() + "\n" + InputManager.instance.TouchStart().position;
		}
	}
}
