/*
 * Shop entry for the free daily gem. On every physics step it polls DailyGemManager and shows the
 * claim button once the time has passed, or a countdown otherwise. It also swaps the displayed gem
 * model when the next gem type changes. Claiming gives the gem through the manager and switches to
 * the countdown at once.
 */
using System;
using UnityEngine;

// Component script for special offer that gives player a gem every day
public class JewelryPackageForDailyGem : MonoBehaviour, JewelryMenuEntry {
    public GemModelChanger gemModelChanger;
    public GameObject acquireButtonParent;
    public MenuText timerText;
    public Button acquireButton;

    public readonly float height = 3.25f; // popup height in window height %%

    bool JewelryMenuEntry.ShouldShow () {
        // Always listed, unlike the paid packages.
        return true;
    }
    float JewelryMenuEntry.GetHeight () {
        return height;
    }

    void Start() {
        acquireButton.clicked += Acquire;
    }

    void OnEnable() {
        gameObject.SetActive(true);
        // Runs the poll at once, so the first frame shows the right state before any physics step.
        FixedUpdate();
    }

    void FixedUpdate() {
	    UpdateButton();
        if (gemModelChanger.currentGemType != DailyGemManager.instance.nextDailyGemType)
        {
            gemModelChanger.ChangeTo(DailyGemManager.instance.nextDailyGemType);
            gemModelChanger.FixGemTransform();
        }
    }

    void UpdateButton() {
        if (DailyGemManager.instance.dailyDiamondDatePassed) {
            ShowAsAvailable();
        } else {
            ShowAsTimer();
        }
    }

    void ShowAsAvailable() {
        acquireButtonParent.gameObject.SetActive(true);
        timerText.gameObject.SetActive(false);
    }

    void ShowAsTimer() {
        // Rounded up so the countdown never shows zero while time remains; for example, 3.2 s
        // shows as 4.
        int wholeSeconds = (int)Math.Ceiling(DailyGemManager.instance.secondsUntilNextDailyDiamond);
        timerText.SetText(TimeFormatter.TotalSecondsToHourMinuteSeconds(wholeSeconds));
        acquireButtonParent.gameObject.SetActive(false);
        timerText.gameObject.SetActive(true);
    }

    void Acquire() {
        // Checked again on click, so a claim made after the gem was already taken gives nothing.
        if (DailyGemManager.instance.dailyDiamondDatePassed) {
            DailyGemManager.instance.GiveGemAndSetNewDate();
            ShowAsTimer();
        }
    }

    GameObject JewelryMenuEntry.gameObject {
        get {
            return this.gameObject;
        }
    }
}
