/*
 * Writes Player's rank score, local rank and RankManager's rankup flag to the required TextMesh
 * about once per second.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class RankDebugText : MonoBehaviour
{
	private TextMesh textMesh;
	private float lastRefresh;

	void Start()
	{
		textMesh = GetComponent<TextMesh>();
	}
	
	// Update is called once per frame
	void Update()
	{
		// lastRefresh starts at 0, so the first text appears once Time.time passes 1 second.
		if (lastRefresh + 1.0f < Time.time)
		{
			lastRefresh = Time.time;
			textMesh.text = "score " + Player.rankScore + " number " + Player.rankLocal + " updatebool " + RankManager.showRankupAnimNextOpportunity;
		}
	}
}
