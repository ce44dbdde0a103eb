// The Preload scene: the camera and the Preloader with its language selector (hidden until asked
// for), its privacy policy popup (hidden until needed) and the splash screen's hint text. The
// language buttons carry plain labels: no translation is loaded before a language is chosen.
using UnityEngine;

public static class PreloadScene
{
    public static void Build()
    {
        GameScene.MakeCamera();

        GameObject root = Make.Root("Preloader");
        Preloader preloader = root.AddComponent<Preloader>();

        GameObject selectorObject = Make.Inactive(Make.Object(root, "LanguageSelector"));
        LanguageSelector selector = selectorObject.AddComponent<LanguageSelector>();
        selector.englishButton = Make.Button(selectorObject, "EnglishButton", null, 0, 3);
        selector.finnishButton = Make.Button(selectorObject, "FinnishButton", null, 0, 1);
        selector.espButton = Make.Button(selectorObject, "SpanishButton", null, 0, -1);
        selector.porButton = Make.Button(selectorObject, "PortugueseButton", null, 0, -3);
        Make.Text(selector.englishButton.gameObject, "English", "English");
        Make.Text(selector.finnishButton.gameObject, "Finnish", "Suomi");
        Make.Text(selector.espButton.gameObject, "Spanish", "Español");
        Make.Text(selector.porButton.gameObject, "Portuguese", "Português");

        GameObject popupObject = Make.Inactive(Make.Object(root, "PrivacyPolicyPopup"));
        PrivacyPolicyPopup popup = popupObject.AddComponent<PrivacyPolicyPopup>();
        popup.policyText = Make.Text(popupObject, "PolicyText", "", 0, 2);
        popup.approveButton = Make.Button(popupObject, "ApproveButton", "OK", 0, -4);

        GameObject hint = Make.Text(root, "HintText", "", 0, -8).gameObject;
        preloader.hintTextChooser = hint.AddComponent<SplashScreenHintTextChooser>();
        preloader.langSelector = selector;
        preloader.privacyPolicyPopup = popup;

        Make.Activate();
    }
}
