/*
 * Holds the rank display references for the multiplayer menu. Fading halves the sprite's alpha but
 * keeps its tint, and unfading resets it to opaque white.
 */
using UnityEngine;

public class MPMenuRankHandler : MonoBehaviour {
  public SpriteRenderer rankSprite;
  public MenuText skillName;
  public Transform playButton;
  public Transform matchingContainer;

  public void SetRankSprite(Sprite sprite) {
    rankSprite.sprite = sprite;
  }
  public void Faded(bool toggle) {
    if (toggle) {
      Color previous = rankSprite.color;
      rankSprite.color = new Color(previous.r, previous.g, previous.b, 0.5f);
    } else {
      rankSprite.color = new Color(1, 1, 1, 1);
    }
  }
}
