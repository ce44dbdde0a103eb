/*
 * Relays Unity's mouse and touch callbacks on this collider to C# events, raising each one only
 * when it has subscribers.
 */
using UnityEngine;

public class TouchableButton : MonoBehaviour
{
	public delegate void VoidEvent();
	public event VoidEvent clicked;
	public event VoidEvent touchEnded;
	public event VoidEvent touchBegan;
	public event VoidEvent hovered;
	public event VoidEvent hoverBegan;
	public event VoidEvent hoverEnded;

	/// <summary>
	/// Unity calls this only when release happens over the same collider the press began on;
	/// touchEnded fires on any release.
	/// </summary>
	void OnMouseUpAsButton()
	{
		if (clicked != null)
		{
			clicked();
		}
	}

	void OnMouseUp()
	{
		if (touchEnded != null)
		{
			touchEnded();
		}
	}

	void OnMouseDown()
	{
		if (touchBegan != null)
		{
			touchBegan();
		}
	}

	void OnMouseOver()
	{
		if (hovered != null)
		{
			hovered();
		}
	}

	void OnMouseEnter()
	{
		if (hoverBegan != null)
		{
			hoverBegan();
		}
	}

	void OnMouseExit()
	{
		if (hoverEnded != null)
		{
			hoverEnded();
		}
	}
}
