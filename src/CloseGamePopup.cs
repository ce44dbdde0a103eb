/*
 * Asked by the back key when nothing else is open: yes quits the game, no closes the popup.
 */
using UnityEngine;

public class CloseGamePopup : View
{
	public Button yesButton;
	public Button noButton;

	void Awake()
	{
		yesButton.clicked += () => Application.Quit();
		noButton.clicked += () => ViewManager.instance.ClosePopup();
	}

	public override float GetViewWidth()
	{
		return 18.5f;
	}
}
