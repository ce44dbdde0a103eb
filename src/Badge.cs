/*
 * Shows a signed score, prefixing + for zero or positive values (5 gives +5, -3 stays -3), and
 * shows or hides both renderers together.
 */
using UnityEngine;

public class Badge : MonoBehaviour
{
	public MeshRenderer badgeBackground;
	public MenuText badgeScore;

	public void SetScore(int score)
	{
		badgeScore.SetText((score >= 0 ? "+" : string.Empty) + score);
	}

	public void SetVisible(bool visible)
	{
		badgeBackground.enabled = visible;
		badgeScore.GetComponent<Renderer>().enabled = visible;
	}
}
