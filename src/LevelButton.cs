using UnityEngine;
using UnityEngine.UI;

// A level on the level map. Its ChapterPage gives it its level index; a click opens the level's
// popup through the LevelMenu it is on.
[RequireComponent(typeof(Button))]
public class LevelButton : MonoBehaviour {
  public int levelIndex;
  public Text label;

  public Level.LevelRules rules {
    get { return Level.GetLevelRules(levelIndex); }
  }

  void Start() {
    GetComponent<Button>().clicked += () => GetComponentInParent<LevelMenu>().OpenLevelPopup(this);
  }

  void OnEnable() {
    if (label != null) {
      label.text = (levelIndex + 1).ToString();
    }
  }

  public Level.Fruit GetChapterFruit() {
    return rules.fruit;
  }
}
