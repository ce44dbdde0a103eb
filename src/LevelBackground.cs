/*
 * Keeps a renderer's colour matched to the current level's fruit. It checks every frame and
 * recolours only when the fruit changes.
 */
using UnityEngine;

// Component script for changing background colour based on current level
public class LevelBackground : MonoBehaviour {

    protected Renderer renderer;

    /// <summary>
    /// Starts as None, so with no level, or a level whose fruit is None, nothing is recoloured
    /// until a different fruit appears.
    /// </summary>
    Level.Fruit currentFruit = Level.Fruit.None;

    void Awake () {
        renderer = GetComponent<Renderer> ();
    }

    void OnEnable () {
        MaybeSetColor ();
    }

    void Update () {
        MaybeSetColor ();
    }

    void MaybeSetColor () {
        if (renderer != null && renderer.material != null) {

            Level.Fruit fruit = Level.Fruit.None;
            if (CurrentGame.level != null) {
                fruit = CurrentGame.level.fruit;
            }
            if (fruit != currentFruit) {
                renderer.material.color = ColorService.GetProfileForFruit(fruit).background;
                currentFruit = fruit;
            }
        }
    }

}
