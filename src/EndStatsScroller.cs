/*
 * Reset swaps the whole list for fresh copies of statPrefab and returns scroll to zero; Update
 * turns a touch's vertical pixel movement into world units to change scroll, and Layout
 * repositions every entry from it.
 */
using System.Collections.Generic;
using UnityEngine;

// The list of statistics at the end of a game, one text a stat, from customStartOffset
// downwards; while touchEnabled a finger drags it up and down.
public class EndStatsScroller : MonoBehaviour
{
	public class EndStat
	{
		public readonly string text;
		public readonly bool highlighted;

		public EndStat(string text) : this(text, false)
		{
		}

		public EndStat(string text, bool highlighted)
		{
			this.text = text;
			this.highlighted = highlighted;
		}
	}

	public MenuText statPrefab;
	public float spacing = 2.5f;
	public Color highlightColor = Color.white;
	public bool touchEnabled;
	public Vector2 customStartOffset;

	private readonly List<MenuText> entries = new List<MenuText>();
	private float scroll;

	public void Reset(List<EndStat> stats)
	{
		foreach (MenuText entry in entries)
		{
			// Previous entries are destroyed first, so stats never pile up across resets.
			Destroy(entry.gameObject);
		}
		entries.Clear();
		scroll = 0f;
		foreach (EndStat stat in stats)
		{
			MenuText entry = Instantiate(statPrefab, transform);
			entry.gameObject.SetActive(true);
			entry.SetText(stat.text);
			if (stat.highlighted)
			{
				entry.SetColor(highlightColor);
			}
			entries.Add(entry);
		}
		Layout();
	}

	void Update()
	{
		if (!touchEnabled || entries.Count == 0)
		{
			return;
		}
		TouchEvent touch = InputManager.instance.CurrentTouch();
		if (touch.phase == TouchEvent.Phase.Ongoing)
		{
			float worldPerPixel = 2f * Camera.main.orthographicSize / Screen.height;
			// With orthographicSize 5 on a 1000-pixel screen, 100 pixels move 1 unit; the cap,
			// (count-1)*spacing, lets the last entry rise to the start offset, which is 7.5 for
			// four entries.
			scroll = Mathf.Clamp(scroll + touch.deltaPosition.y * worldPerPixel, 0f, (entries.Count - 1) * spacing);
			Layout();
		}
	}

	void Layout()
	{
		for (int i = 0; i < entries.Count; i++)
		{
			// A larger scroll lifts every entry by the same amount.
			entries[i].transform.localPosition = new Vector3(customStartOffset.x, customStartOffset.y - i * spacing + scroll, 0f);
		}
	}
}
