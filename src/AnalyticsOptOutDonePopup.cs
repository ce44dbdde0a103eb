/*
 * Confirms the opt-out finished. Its only button quits the application, and the default close
 * button is hidden.
 */
using System;
using UnityEngine;

using Object = UnityEngine.Object;

public class AnalyticsOptOutDonePopup : View
{
	public Button okButton;

	public override bool showDefaultClosePopupButton {
		get {
			return false;
		}
	}

	void Start()
	{
		okButton.clicked += () => Application.Quit();
	}

	public override float GetViewWidth()
	{
		return 18.5f;
	}
}
