using UnityEngine;

// Draws an outline around its TextMesh: the outline copies behind the text follow its text and
// take outlineColor.
[RequireComponent(typeof(TextMesh))]
public class TextOutline : MonoBehaviour
{
	public Color outlineColor = Color.black;
	public TextMesh[] outlineCopies;

	private TextMesh textMesh;

	void Awake()
	{
		textMesh = GetComponent<TextMesh>();
	}

	void LateUpdate()
	{
		foreach (TextMesh copy in outlineCopies)
		{
			copy.text = textMesh.text;
			copy.color = outlineColor;
		}
	}
}
