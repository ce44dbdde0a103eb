/*
 * Stacks chapter pages from the bottom up inside a ScrollRect. The content is sized to only the
 * pages whose first level is within reach, and the view scrolls to the bottom or top of the page
 * holding a given level. Awake gathers the pages once and gives each its starting level index as a
 * running sum of button counts. Offsets are measured upward from the content bottom, while
 * anchored positions are relative to the content centre, so many steps convert by half the total
 * height. After any scroll, only pages near the current position stay active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class LevelMenuScrollView : MonoBehaviour {
  ScrollRect scrollRect;
  ChapterPage[] allPages;
  ChapterPage[] availablePages;
  /// <summary>
  /// Sum of the available page heights minus 2. It sets the content height and is the reference for
  /// turning bottom offsets into anchored positions.
  /// </summary>
  float availablePagesTotalHeight;

  float viewportHeight {
    get { return scrollRect.viewport.rect.height; }
  }

  void Awake() {
    scrollRect = GetComponent<ScrollRect>();
    InitPages();
    scrollRect.onValueChanged.AddListener((Vector2 _) => OnScroll());

    SetAvailablePagesUpToLevel(0);
  }

  void InitPages() {
    allPages = scrollRect.content.gameObject.GetComponentsInChildren<ChapterPage>(includeInactive : true);
    // After reversing, allPages[0] gets first level index 0 and is laid out lowest.
    Array.Reverse(allPages);
    var levelCounter = 0;
    // Pages with 10, 12 and 8 buttons get first level indices 0, 10 and 22.
    for (int i = 0; i < allPages.Length; i++) {
      allPages[i].Init(levelCounter);
      levelCounter += allPages[i].GetLevelButtonCount();
    }
  }

  void SetAvailablePagesUpToLevel(int maxLevelToShow) {
    var availablePageCount = 0;
    // Counts the leading pages whose first level is at most maxLevelToShow. First indices rise
    // along allPages, so the first page past the limit ends the run. For example, first indices 0,
    // 10 and 22 with a limit of 10 give two pages.
    for (; availablePageCount < allPages.Length; availablePageCount++) {
      var page = allPages[availablePageCount];
      if (page.GetFirstLevelIndex() > maxLevelToShow) {
        break;
      }
    }

    availablePages = new ChapterPage[availablePageCount];
    Array.Copy(allPages, availablePages, availablePages.Length);

    SetTotalHeight();
    SetPagePositions();
  }

  void SetTotalHeight() {
    availablePagesTotalHeight = 0f;
    foreach (var chapterPage in availablePages) {
      availablePagesTotalHeight += GetPageHeight(chapterPage);
    }
    availablePagesTotalHeight -= 2; // A little margin, to prevent sub-pixel scrolling
  }

  void SetPagePositions() {
    // Starts at the content's bottom edge, which is at minus half the total height from its
    // centre, and sets each page's centre. For example, heights 100 and 200 (total 298) put the
    // pages at -99 and 51.
    float offsetFromBottom = -availablePagesTotalHeight / 2;
    foreach (var chapterPage in availablePages) {
      var chapterPageHeight = GetPageHeight(chapterPage);
      var rt = chapterPage.GetComponent<RectTransform>();
      rt.anchoredPosition = new Vector2(0, offsetFromBottom + chapterPageHeight / 2);
      offsetFromBottom += chapterPageHeight;
    }

    scrollRect.content.sizeDelta = new Vector2(scrollRect.content.sizeDelta.x, availablePagesTotalHeight);
  }

  static float GetPageHeight(ChapterPage page) {
    return page.GetComponent<RectTransform>().rect.height;
  }

  public void ShowOnlyUpToAndIncludingLevel(int levelIndex) {
    SetAvailablePagesUpToLevel(levelIndex);

    foreach (var page in availablePages) {
      page.SetMaxLevelVisible(levelIndex);
    }
  }

  public void HideAllButtons() {
    foreach (var page in availablePages) {
      page.SetMaxLevelVisible(-1);
    }
  }

  public void SetScrollable(bool shouldBeScrollable) {
    scrollRect.vertical = shouldBeScrollable;
  }

  public void ScrollToLevel(int levelIndex) {
    int indexInPage;
    ChapterPage page = TryGetPageForLevel(levelIndex, out indexInPage);

    if (page != null) {
      // Levels in the lower half of their page scroll to its bottom, and the rest scroll to its
      // top. A 10-button page starting at 20 sends levels 20 to 24 to the bottom and 25 to 29 to
      // the top.
      if (levelIndex < page.GetFirstLevelIndex() + page.GetLevelButtonCount() / 2.0) {
        ScrollToBottomOfPage(page);
      } else {
        ScrollToTopOfPage(page);
      }
    } else if (availablePages.Length > 0) {
      ScrollToBottomOfPage(availablePages[availablePages.Length - 1]);
    }
  }

  ChapterPage TryGetPageForLevel(int levelIndex, out int indexInPage) {
    foreach (var page in availablePages) {
      var firstIndexInPage = page.GetFirstLevelIndex();
      // Exclusive bound: one past the page's last level.
      var lastIndexInPage = firstIndexInPage + page.GetLevelButtonCount();

      if (firstIndexInPage <= levelIndex && levelIndex < lastIndexInPage) {
        indexInPage = levelIndex - firstIndexInPage;
        return page;
      }
    }

    indexInPage = 0;
    return null;
  }

  void ScrollToTopOfPage(ChapterPage page) {
    var offsetForTopOfPage = FindPageBottomOffset(page) + GetPageHeight(page);
    ScrollToOffsetFromBottom(offsetForTopOfPage - viewportHeight / 2);
  }

  void ScrollToBottomOfPage(ChapterPage page) {
    var offsetForBottomOfPage = FindPageBottomOffset(page);
    if (page == availablePages[0]) {
      offsetForBottomOfPage += 210; // Fudge factor to make scroll all the way down with extra space
    }
    ScrollToOffsetFromBottom(offsetForBottomOfPage + viewportHeight / 2);
  }

  float FindPageBottomOffset(ChapterPage pageToFind) {
    float offset = 0;
    foreach (var page in availablePages) {
      if (page == pageToFind) {
        return offset;
      }
      offset += GetPageHeight(page);
    }
    // Callers pass pages taken from availablePages, so the loop returns before this line.
    throw new ArgumentException("Could not find given page");
  }

  void ScrollToOffsetFromBottom(float offset) {
    // Turns an offset measured up from the content bottom into the content's anchored y. For
    // example, total 1000 and offset 300 give 200.
    var offsetForTopOfContent = availablePagesTotalHeight / 2;
    var newPosition = offsetForTopOfContent - offset;

    scrollRect.content.anchoredPosition = new Vector2(0, newPosition);

    // Refreshes page activation for the new position straight away.
    OnScroll();
  }

  public void ShowTutorialHand() {
    // The tutorial hand is on the first chapter page, whichever pages are available.
    allPages[0].SetTutorialHandVisible(true);
  }

  public void HideTutorialHand() {
    allPages[0].SetTutorialHandVisible(false);
  }

  void OnScroll() {
    SetOnlyNearbyPagesToActive();
  }

  void SetOnlyNearbyPagesToActive() {
    var currentPageBottomOffset = 0f;
    // Reads the negated bottom offset of the content as the current position, measured up from the
    // content bottom.
    var viewportTopOffset = -scrollRect.content.offsetMin.y;

    foreach (var page in availablePages) {
      var pageHeight = GetPageHeight(page);
      var nextPageBottomOffset = currentPageBottomOffset + pageHeight;
      var prevPageBottomOffset = currentPageBottomOffset - pageHeight;
      var afterNextPageBottomOffset = nextPageBottomOffset + pageHeight;

      // A page stays active when that position lies between one page height below its bottom and
      // two heights above it, using the page's own height. Pages outside availablePages are left
      // untouched.
      if (prevPageBottomOffset <= viewportTopOffset && viewportTopOffset <= afterNextPageBottomOffset) {
        page.ActivatePage();
      } else {
        page.DeactivatePage();
      }
      currentPageBottomOffset = nextPageBottomOffset;
    }
  }
}
