/*
 * Runs the game screen for single player and multiplayer on top of the view stack. View changes
 * and finished events both trigger a fresh look at pause state, the staked life and music, and
 * each of these depends on whether this view is the only one showing. WasAdded starts a
 * single-player round by resetting the spawner and queueing intro popups on the EventManager.
 * WasRemoved settles the staked life and returns to single-player setup. Outside code drives
 * multiplayer through ReadyMPGame, StartMPGame, WaitMPEnd and EndMPGame, and CurrentGame.paused
 * and disabled are the switches they share.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ralbevel;

public class GameView : View {

    public LetterSpawner letterSpawner;
    public LifeManager lifeManager;
    public AudioManager audioManager;
    public Button gameEndOkButton;
    public Transform gameArea;
    public Camera blockCamera;
    public Camera gemCamera;
    public GamePopup gameStartPopup;
    public GameObject MPWaitScreen;
    public NoLivesPopup noLivesPopup;
    public DailyGemPopup dailyGemPopup;


    /// <summary>
    /// Only the first single-player entry jumps to the last level. ReadyMPGame also clears this
    /// flag, so a later single-player entry keeps the current level.
    /// </summary>
    private bool newSession = true;

    void Start () { // Called when game instance created
        // Each of the three handlers listens to both view changes and event endings, because
        // either one can change whether the screen is uncovered and idle.
        ViewManager.instance.onAnyViewChanged += UpdatePausedness;
        EventManager.instance.onEventEnded += UpdatePausedness;

        ViewManager.instance.onAnyViewChanged += PlaceLifeAtStakeIfSinglePlayerGameJustStarted;
        EventManager.instance.onEventEnded += PlaceLifeAtStakeIfSinglePlayerGameJustStarted;

        ViewManager.instance.onAnyViewChanged += UpdateMusic;
        EventManager.instance.onEventEnded += UpdateMusic;

        // Sets the starting pause state before any callback has fired.
        UpdatePausedness();
    }

    public override void WasAdded() { // Called when view stack is set to this view
        // Multiplayer entry skips this block and gets its setup through ReadyMPGame instead.
        if (!CurrentGame.multiplayer) {
            MPWaitScreen.SetActive(false);
            if (newSession) {
                Level.SetLastLevelAsCurrent();
                newSession = false;
            }
            letterSpawner.ResetGame();
            ShowLevelPopup();
        }
    }

    /// <summary>
    /// The game is paused while any event, such as an intro popup, is queued or running. In single
    /// player it is also paused while another view covers this one. In multiplayer the early return
    /// sets only paused and leaves disabled as the MP methods set it.
    /// </summary>
    private void UpdatePausedness() {
        if (CurrentGame.multiplayer) {
            CurrentGame.paused = !EventManager.instance.isEmpty;
            return;
        }
        else {
            if (!WeAreForegrounded()) {
                CurrentGame.paused = true;
            }
            else {
                CurrentGame.paused = !EventManager.instance.isEmpty;
            }
        }

        CurrentGame.disabled = CurrentGame.paused;
    }

    /// <summary>
    /// Stakes a life only once play can start: the screen is uncovered, no events are pending, the
    /// game is single player and the level is not a tutorial. The isLifeAtStake check stops
    /// repeated callbacks from staking a second life. WasRemoved consumes the staked life and
    /// ReadyMPGame reclaims it.
    /// </summary>
    private void PlaceLifeAtStakeIfSinglePlayerGameJustStarted() {
        if
        (
            WeAreForegrounded() &&
            EventManager.instance.isEmpty &&
            !CurrentGame.multiplayer &&
            !lifeManager.isLifeAtStake &&
            !CurrentGame.level.tutorial
        ) {
            lifeManager.PlaceLifeAtStake();
        }
    }

    private void UpdateMusic() {
        if (WeAreForegrounded()) {
            // With a zero-based index, every tenth level is a boss level. For example,
            // currentLevel 9 gives (9 + 1) % 10 == 0, so intense music plays, while 10 gives 11 %
            // 10 == 1, so calm music plays.
            bool isBossLevel = CurrentGame.currentLevel > 0 && (CurrentGame.currentLevel + 1) % 10 == 0;
            if (CurrentGame.multiplayer || isBossLevel) {
                audioManager.PlayIntenseMusic();
            }
            else {
                audioManager.PlayCalmMusic();
            }
        }
    }

    /// <summary>
    /// True only when this is the base view and no side view or popup view sits over it.
    /// </summary>
    private bool WeAreForegrounded() {
        ViewManager vm = ViewManager.instance;
        return vm.currentBaseView == this && vm.currentSideView == null && vm.currentPopupView == null;
    }

    public override void WasBackgrounded() { // Called when non-base view (popup/menu) gets added
        letterSpawner.finger.ClearAndHide();
    }

    public override void WasRemoved() { // Called when level is left / view stack removed
        if (!CurrentGame.multiplayer) {
            // Leaving a single-player level with a life still at stake spends that life. In
            // multiplayer the life was already taken back in ReadyMPGame.
            lifeManager.ConsumeLifeAtStake();
        }
        letterSpawner.RemoveAllOpponentBlocks();
        Analytics.instance.QuitLevelIfInLevel(quitApp: false);

        // Runs for both modes, so every exit leaves single-player setup in place for the next
        // entry.
        Multiplayer.instance.Disconnect();
        CurrentGame.SetupSingleplayer();
    }



    public void ShowBlocks() {
        // Both cameras must be assigned; if either one is missing, neither is toggled.
        if(blockCamera != null && gemCamera != null) {
            blockCamera.enabled = true;
            gemCamera.enabled = true;
        }
    }

    public void HideBlocks() {
        if (blockCamera != null && gemCamera != null) {
            blockCamera.enabled = false;
            gemCamera.enabled = false;
        }
    }

    private void ShowLevelPopup() {

        // These two popups are shown directly rather than queued, so the ClearQueue call below
        // does not remove them.
        if (lifeManager.lives == 0) {
            ViewManager.instance.ShowPopup(noLivesPopup);
        }

        if (DailyGemManager.instance.dailyDiamondDatePassed) {
            ViewManager.instance.ShowPopup(dailyGemPopup);
        }

        // At most one objective branch matches. For any other objective, both texts stay empty.
        string objectiveText = string.Empty;
        string objectiveNumberText = string.Empty;

        if (CurrentGame.level.objective == Objective.ButtonAtStart) {
            objectiveText = Translate.instance.TranslateText("%game_objective_dropfruits%");
        }

        // Number score to reach to finish
        if (CurrentGame.level.objective == Objective.Score) {
            objectiveText = Translate.instance.TranslateText("%game_objective_points%", new object[] { CurrentGame.level.scoreGoal });
            objectiveNumberText = CurrentGame.level.scoreGoal.ToString();
        }

        // All of the given letter
        if (CurrentGame.level.objective == Objective.ClearSameLetter) {
            objectiveText = Translate.instance.TranslateText("%game_objective_useall%", new object[] { CurrentGame.level.lettersToClear });
            objectiveNumberText = CurrentGame.level.lettersToClear;
        }

        // Drops any intro popup or event left over from a previous round. This round's popups are
        // then queued in order: fruit intro, objective, level description.
        gameStartPopup.ForceClose();
        EventManager.instance.ClearQueue();

        // Show fruit intro screen
        Level.Fruit fruit = Level.GetFruitIfFirstSeenInCurrentLevel();
        // The fruit intro appears only the first time a fruit is seen, and a level can turn it
        // off.
        if (fruit != Level.Fruit.None && !CurrentGame.level.skipObjectiveScreen) {
            EventManager.instance.Queue(new StartPopupEvent(gameStartPopup, new GamePopup.FruitPopup(fruit)));
        }

        // Multiplayer tutorial levels get no objective popup. ButtonAtStart levels reuse the fruit
        // popup layout and add the objective text.
        if (!CurrentGame.level.mpTut && !CurrentGame.level.skipObjectiveScreen) {
            if (CurrentGame.level.objective == Objective.ButtonAtStart) {
                EventManager.instance.Queue(new StartPopupEvent(gameStartPopup, new GamePopup.FruitPopup(CurrentGame.level.fruit, objectiveText)));
            } else {
                EventManager.instance.Queue(new StartPopupEvent(gameStartPopup, new GamePopup.ObjectivePopup(objectiveText, objectiveNumberText)));
            }
        }


        if (CurrentGame.level.description != string.Empty) {
            EventManager.instance.Queue(new StartPopupEvent(gameStartPopup, new GamePopup.TextPopup(CurrentGame.level.description)));
        }
    }


    /// <summary>
    /// Takes back the staked life so that a match does not cost it. It then drops queued events,
    /// resets the board and freezes play behind the wait screen until StartMPGame runs.
    /// </summary>
    public void ReadyMPGame(bool isLocalBotGame) {

        lifeManager.ReclaimLifeAtStake();

        EventManager.instance.ClearQueue();

        Debug.Log("ReadyMPGame");
        letterSpawner.ResetGame();
        newSession = false;
        CurrentGame.disabled = true;
        CurrentGame.paused = true;
        MPWaitScreen.SetActive(true);
        gameStartPopup.ForceClose();
        letterSpawner.CloseEndPopup();
    }

    public void WaitMPEnd() {
        CurrentGame.disabled = true;
        CurrentGame.paused = true;
        MPWaitScreen.SetActive(true);
        Debug.Log("wait mp end score from other player");
    }

    /// <summary>
    /// Closes whatever popup is showing, resets game state, unfreezes play and starts the countdown
    /// component that sits on the wait-screen object.
    /// </summary>
    public void StartMPGame() {
        ViewManager.instance.ClosePopup();

        CurrentGame.ResetGameState();
        CurrentGame.disabled = false;
        CurrentGame.paused = false;
        ShowBlocks();
        MPWaitScreen.SetActive(false);
        MPWaitScreen.GetComponent<MPCountdown>().RunCountdown();
    }

    public void EndMPGame() {
        MPWaitScreen.SetActive(false);
        ShowBlocks();
    }

    /// <summary>
    /// Width of the game area mesh's local-space bounds, with no transform scale applied.
    /// </summary>
    public override float GetViewWidth() {
        return gameArea.GetComponent<MeshFilter>().mesh.bounds.size.x;
    }
}
