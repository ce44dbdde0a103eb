/*
 * Shows a random splash screen hint in this object's TextMesh: one of the hints downloaded for the
 * player's language, or one of the built-in translated hints when none were downloaded.
 */
using UnityEngine;

public class SplashScreenHintTextChooser : MonoBehaviour {
    private static readonly string[] builtInHints = { "%splash_hint_1%", "%splash_hint_2%", "%splash_hint_3%" };

    public void ShowRandomHintText() {
        string[] hints = SplashScreenHintDatabase.instance.GetHints(Player.languageCode);
        string hint;
        if (hints.Length > 0) {
            hint = hints[Random.Range(0, hints.Length)];
        } else {
            hint = Translate.instance.TranslateText(builtInHints[Random.Range(0, builtInHints.Length)]);
        }
        GetComponent<TextMesh>().text = hint;
    }
}
