using System.Collections.Generic;
using UnityEngine;

// Fades out the stat texts of the end-game list as they scroll out of its visible band.
public class StatsFadeHandler : MonoBehaviour
{
	public float visibleHalfHeight = 5f;
	public float fadeDistance = 1.5f;

	private List<TextMesh> texts = new List<TextMesh>();

	public void AddChildrenToList()
	{
		texts = new List<TextMesh>(GetComponentsInChildren<TextMesh>(true));
	}

	void LateUpdate()
	{
		texts.RemoveAll(text => text == null);
		foreach (TextMesh text in texts)
		{
			float distance = Mathf.Abs(text.transform.localPosition.y);
			Color color = text.color;
			color.a = Mathf.Clamp01((visibleHalfHeight - distance) / fadeDistance);
			text.color = color;
		}
	}
}
