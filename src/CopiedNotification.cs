using System.Collections;
using UnityEngine;

// Tells the player for a moment that a text was copied to the clipboard.
public class CopiedNotification : MonoBehaviour
{
	public float showSeconds = 2f;

	public void Show()
	{
		gameObject.SetActive(true);
		StopAllCoroutines();
		StartCoroutine(HideAfterDelay());
	}

	IEnumerator HideAfterDelay()
	{
		yield return new WaitForSeconds(showSeconds);
		gameObject.SetActive(false);
	}
}
