/*
 * Runs the level-selection screen. When the menu is added, it closes any open level popup, limits
 * the scroll view to unlocked levels and scrolls to a target level. It also starts a lazy refresh
 * of cached high scores. Tapping a level either opens its popup or, for tutorial levels, starts
 * the game at once. Starting a game sets the current level and makes the game view the base view.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelMenu : View {
  public LevelMenuScrollView scrollView;
  public LevelButtonPopup levelButtonPopup;
  public Button beginTutorialButton;

  public GameView gameView;
  /// <summary>
  /// False until the first WasAdded finishes. That first visit always scrolls to the unlocked
  /// level.
  /// </summary>
  private bool shownOnce;

  void Start() {
    beginTutorialButton.clicked += () => StartGame(Level.firstLevelIndex);
  }

  public void StartGame(int level) {
    Debug.Log("*** Starting level #" + level + " ***");

    if (!Level.IsInitialTutorialLevelIndex(level)) {
      GameEndPopup.ReloadScores(level);
    }

    CurrentGame.SetLevel(level);

    if (gameView != null) {
      ViewManager.instance.SetBaseView(gameView);
      CloseLevelPopupAndRestoreScrollView();
    }
  }

  public override void WasAdded() {
    CloseLevelPopupAndRestoreScrollView();

    // The first visit, or any visit where the level after the last one played is still locked,
    // scrolls to the highest unlocked level. Otherwise it scrolls to the next level. For example,
    // lastLevelPlayed 4 and unlockedLevel 7 scroll to level 5.
    if (!shownOnce || Level.lastLevelPlayed + 1 > Level.unlockedLevel) {
      scrollView.ScrollToLevel(Mathf.Max(0, Level.unlockedLevel));
    } else {
      scrollView.ScrollToLevel(Mathf.Max(0, Level.lastLevelPlayed) + 1);
    }

    shownOnce = true;

    var lazyRefreshDeadline = new Ralbevel.Deadline(30);
    HighscoreService.instance.StartUpdatingCachedHighScoresIfStale(lazyRefreshDeadline);
  }

  void MaybeShowTutorialHand() {
    if (Level.unlockedLevel == 0) {
      scrollView.ShowTutorialHand();
    } else {
      scrollView.HideTutorialHand();
    }
  }

  public void OpenLevelPopup(LevelButton levelButton) {
    scrollView.SetScrollable(false);
    scrollView.HideAllButtons();
    scrollView.HideTutorialHand();

    if (Level.GetLevelRules(levelButton.levelIndex).tutorial) {
      StartGame(levelButton.levelIndex);
    } else {
      levelButtonPopup.SetLevelInfo(levelButton);
      levelButtonPopup.gameObject.SetActive(true);
    }
  }

  public void CloseLevelPopupAndRestoreScrollView() {
    levelButtonPopup.gameObject.SetActive(false);
    MaybeShowTutorialHand();
    scrollView.ShowOnlyUpToAndIncludingLevel(Mathf.Max(0, Level.unlockedLevel));
    scrollView.SetScrollable(true);
  }

  public override float GetViewWidth() {
    var camera = GetComponentInParent<Canvas>().worldCamera;
    var additionalMarginSize = 0.1f;

    // Full camera width in world units, which is twice the orthographic half-height times the
    // aspect ratio, less a 0.1 margin.
    return 2 * camera.orthographicSize * camera.aspect - additionalMarginSize;
  }
}
