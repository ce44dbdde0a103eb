/*
 * Popup that introduces a gem power-up. SetNextGemIntro is called before the popup is shown; it
 * stores the gem type and hides every demo object. WasShown then tints the background and letter
 * blocks to the current fruit's colours, hooks the OK button and starts the animator state and
 * texts for that type. WasHidden unhooks the button, so each show is paired with a hide.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GemIntroductionPopup : View {
    public MeshRenderer popupBackground;
    public MenuText gemNameText;
    public MenuText gemDescriptionText;
    public ParticleSystem gemFlashEffect;
    public Animator gemDemonstrationAnimator;
    public GUIButton okButton;
    public List<Renderer> letterBlocks;
    public Texture templateTexture;

    /// <summary>
    /// Stays set after showing, so showing the popup again without calling SetNextGemIntro replays
    /// the same demo.
    /// </summary>
    private Gem.Type? gemTypeToDemonstrate = null;

    void ClosePopup() {
        ViewManager.instance.ClosePopup();
    }

    void Update() {

    }

    public override void WasShown() {
        popupBackground.material.color = ColorService.GetProfileForFruit(CurrentGame.level.fruit).background;

        foreach (Renderer renderer in letterBlocks) {
            renderer.material.color = ColorService.GetProfileForFruit(CurrentGame.level.fruit).block;
        }

        // Added on each show and removed in WasHidden, so one show/hide pair leaves the button
        // with one handler.
        okButton.clicked += ClosePopup;

        gemFlashEffect.Play();

        if (gemTypeToDemonstrate != null) {
            StartDemonstrationAnimation((Gem.Type)gemTypeToDemonstrate);
        }

    }

    public override void WasHidden() { // Called when popup stack is set to empty
        okButton.clicked -= ClosePopup;
    }

    public void SetNextGemIntro(Gem.Type gemType) {
        gemTypeToDemonstrate = gemType;
        // Iterating a Transform visits only its direct children.
        foreach (Transform child in gemDemonstrationAnimator.gameObject.transform) {
            //set each child of demonstration animator to false and restore it in the right demonstartion animation
            child.gameObject.SetActive(false);
        }

    }

    void StartDemonstrationAnimation(Gem.Type gemType) {
        // A type with no branch here plays no animation and keeps the previous name and
        // description texts.
        if (gemType == Gem.Type.Pink) {
            gemDemonstrationAnimator.Play("gemPinkDemo");
            gemNameText.SetText("%gem_introduction_vowel%");
            gemDescriptionText.SetText("%gem_vowel_descr%");
        } else if (gemType == Gem.Type.Blue) {
            gemDemonstrationAnimator.Play("gemBlueDemo");
            gemNameText.SetText("%gem_introduction_consonant%");
            gemDescriptionText.SetText("%gem_consonant_descr%");
        } else if (gemType == Gem.Type.Purple) {
            gemDemonstrationAnimator.Play("gemMagentaDemo");
            gemNameText.SetText("%gem_introduction_joker%");
            gemDescriptionText.SetText("%gem_joker_descr%");
        } else if (gemType == Gem.Type.Yellow) {
            gemDemonstrationAnimator.Play("gemYellowDemo");
            gemNameText.SetText("%gem_introduction_rowbomb%");
            gemDescriptionText.SetText("%gem_rowbomb_descr%");
        } else if (gemType == Gem.Type.Green) {
            gemDemonstrationAnimator.Play("gemGreenDemo");
            gemNameText.SetText("%gem_introduction_finder%");
            gemDescriptionText.SetText("%gem_wordfinder_descr%");
        }

    }

    public override float GetViewWidth() {
        return 12.5f;
    }
}
