using UnityEngine;

// Shown after every tenth level: how far the player has come through the levels.
public class ProgressPopup : MonoBehaviour
{
	public MenuText progressText;
	public Button closeButton;

	void Awake()
	{
		closeButton.clicked += ForceClose;
	}

	public void Show()
	{
		gameObject.SetActive(true);
		progressText.SetText((CurrentGame.currentLevel + 1) + " / " + (Level.lastLevelIndex + 1));
	}

	public void ForceClose()
	{
		gameObject.SetActive(false);
	}
}
