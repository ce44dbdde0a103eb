/*
 * Language picker that stores the chosen code through Player, hides itself and then raises
 * languageSelected.
 */
using UnityEngine;

public class LanguageSelector : MonoBehaviour {
    
	/// <summary>
	/// Starts with an empty handler, so raising the event needs no null check.
	/// </summary>
	public event System.Action languageSelected = delegate { };

	public Button englishButton;
    public Button finnishButton;
    public Button espButton;
    public Button porButton;

	public void Show () {
        // hard to show without this since the popup is hidden on start by default
        gameObject.SetActive(true);
	}

    void Start () {
        // Each button passes a fixed code: en, fi, es or pt.
        englishButton.clicked += delegate {
            SetLanguage("en");
        };

        finnishButton.clicked += delegate {
            SetLanguage("fi");
        };

        espButton.clicked += delegate {
            SetLanguage("es");
        };

        porButton.clicked += delegate {
            SetLanguage("pt");
        };
	}

    void SetLanguage(string languageCode) {
        Player.SetLanguageCodeFromLoadingPhase(languageCode);
        gameObject.SetActive(false);
        languageSelected();
    }
}
