/*
 * Helpers that the gem demonstration animations call to swap block textures, fire particle effects
 * and change the big letter button text. The demo runs on its own renderers and never touches the
 * game board.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GemDemonstrationAnimations : MonoBehaviour {

    public ParticleSystem gemUseEffect;
    public ParticleSystem sweepEffect;
    public TextMesh mainLetterButtonText;
    public List<Renderer> blocksMaterialsInJokerIntro;
    //to avoid potential problem where the block material reference in demonstration animations would a sharedMaterial that is referenced in the actual game
    //we use a template texture and an selected texture to change the block materialtextures
    public Texture templateTexture;
    public Texture selectedTexture;

    public void ResetBlockMaterials() {
        // Renderer.material gives each demo renderer its own material instance, so swapping its
        // texture leaves other blocks that share the material unchanged.
        foreach (Renderer blockRenderer in blocksMaterialsInJokerIntro) {
            blockRenderer.material.mainTexture = templateTexture;
        }

    }
    public void SetBlockMaterialToSelected(int index) {
            // index must be within the list, or the indexer throws.
            blocksMaterialsInJokerIntro[index].material.mainTexture = selectedTexture;
    }
    public void PlayGemUseEffect() {
        // The object is activated first because a particle system on an inactive GameObject does
        // not emit.
        gemUseEffect.gameObject.SetActive(true);
        gemUseEffect.Play();
    }
    public void PlaySweepEffect() {
        sweepEffect.gameObject.SetActive(true);
        sweepEffect.Play();
    }
    public void ChangeMainLetterButtonText(string text) {
        mainLetterButtonText.text = text;
    }

    public void ChangeMainLetterButtonTextToRandomVowel() {
        string vowels = "AEIOU";
        // Random.Range with int bounds excludes the maximum, so each letter in the string has an
        // equal chance.
        char randomVowel = vowels[UnityEngine.Random.Range(0, vowels.Length)];
        mainLetterButtonText.text = randomVowel.ToString();
    }
    public void ChangeMainLetterButtonTextToRandomConsonant() {
        string consonants = "STKPLVNM";
        char randomConsonant = consonants[UnityEngine.Random.Range(0, consonants.Length)];
        mainLetterButtonText.text = randomConsonant.ToString();
    }



}
