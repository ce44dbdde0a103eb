/*
 * Shows the popup on start and pauses play. The event is done once the popup object is inactive,
 * and End then unpauses and hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericPopupEvent : GameEvent
{
	private GenericPopup popup;

	public GenericPopupEvent(GenericPopup genericPopup)
    {
		popup = genericPopup;
	}

	public override void Start()
    {
		base.Start();
		popup.Show();
	}

    public override void End()
    {
        base.End();
        popup.Hide();
    }

    public override bool IsDone()
    {
		return !popup.gameObject.activeSelf;
	}
}
