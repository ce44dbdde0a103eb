using UnityEngine;

// A page of the level map: its LevelButtons are numbered from the page's first level index, and
// only the levels up to the highest unlocked one show.
public class ChapterPage : MonoBehaviour {
  // The page's buttons, hidden while the page is far from the visible part of the map.
  public GameObject content;
  public GameObject tutorialHand;

  LevelButton[] levelButtons = new LevelButton[0];
  int firstLevelIndex;

  public void Init(int firstLevelIndex) {
    this.firstLevelIndex = firstLevelIndex;
    levelButtons = GetComponentsInChildren<LevelButton>(includeInactive : true);
    for (int i = 0; i < levelButtons.Length; i++) {
      levelButtons[i].levelIndex = firstLevelIndex + i;
    }
  }

  public int GetLevelButtonCount() {
    return levelButtons.Length;
  }

  public int GetFirstLevelIndex() {
    return firstLevelIndex;
  }

  // -1 hides every button.
  public void SetMaxLevelVisible(int maxLevelIndex) {
    foreach (var button in levelButtons) {
      button.gameObject.SetActive(button.levelIndex <= maxLevelIndex && Level.IsValidLevelIndex(button.levelIndex));
    }
  }

  public void SetTutorialHandVisible(bool visible) {
    if (tutorialHand != null) {
      tutorialHand.SetActive(visible);
    }
  }

  public void ActivatePage() {
    content.SetActive(true);
  }

  public void DeactivatePage() {
    content.SetActive(false);
  }
}
