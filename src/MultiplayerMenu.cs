/*
 * Controls the multiplayer screen, switching between an arena panel and a friend list and reacting
 * to matchmaking events. One State value drives the display. SetState applies it to the match
 * dialog, search mode and friend list, and each of these reads the shared inArena and
 * waitingForFriendResponse flags. Multiplayer events, registered in Awake, change the state; for
 * example, matchmaking start sets Searching and a proposed match sets Challenged with the
 * opponent's name. The accept, reject and random buttons pass choices back to Multiplayer. A
 * poller refreshes friends from the backend, doing real work only while the friend list is open.
 */
using System;
using UnityEngine;

public class MultiplayerMenu : View {
  public Button randomButton;
  public MenuText randomText;
  public GameObject searchIndicator;

  public GameObject playerListRoot;
  public GameObject waitingForResponseText;
  public GameObject cancelWaitingForFriendResponseButtonContainer;
  public Button cancelWaitingForFriendResponseButton;
  public GameObject inviteMoreFriendsButton;

  public GameObject randomButtonObject;
  public GameObject facebookButtonObject;

  public GameObject matchDialog;
  public MenuText dialogText;
  public Button acceptButton;
  public Button rejectButton;
  public GameObject acceptObject;
  public GameObject rejectObject;
  public GameObject waitIndicator;

  public TextMesh hintText;

  public Button arenaButton;
  public Button friendListButton;
  public GameObject arenaMenu;
  public GameObject friendListMenu;

  /// <summary>
  /// The arena panel is the default. inFriendMenu is simply the inverse of this flag.
  /// </summary>
  bool inArena = true;

  bool waitingForFriendResponse;

  MPPlayerListScroller playerList { get { return playerListRoot.GetComponent<MPPlayerListScroller>(); } }

  bool inFriendMenu { get { return !inArena; } }

  public override float GetViewWidth() {
    return 8.6f;
  }

  void Awake() {
    SetUpEventHandlers();
    // Applies the starting Idle state so the panels match it before the first frame.
    SetState(state);
  }

  GentlePoller friendUpdater;

  void Start() {
    // Polls between 15 and 180 seconds apart. Outside the friend menu, each poll is an immediate
    // success.
    friendUpdater = new GentlePoller(() => inFriendMenu ? Friends.instance.UpdateFriendsFromBackend() : Ralbevel.CoroutineTask.Successful(), minDelay: 15, maxDelay: 180);
    if (inFriendMenu) {
      friendUpdater.WaitAndStart();
    }

    MaybeShowHint();
  }

  void SetUpEventHandlers() {
    randomButton.clicked += RandomClicked;
    acceptButton.clicked += AcceptClicked;
    rejectButton.clicked += RejectClicked;
    playerList.FriendCountChanged += MaybeShowHint;
    Multiplayer.instance.onWaitingToAcceptMatchOrInvite += DisplayChallenge;
    Multiplayer.instance.onMatchmakingFailed += DisplayMatchmakingFailed;
    Multiplayer.instance.onFriendJoinVersionMismatch += DisplayFriendJoinVersionMismatch;
    // An outgoing friend challenge opens the friend list, which then shows the waiting text and
    // cancel button. A disconnect clears the flag and returns to Idle.
    Multiplayer.instance.onWaitingForResponseFromFriend += () => { waitingForFriendResponse = true; OpenFriendListMenu(); };

    Multiplayer.instance.onDisconnect += () => { waitingForFriendResponse = false; ResetMenu(); };
    Multiplayer.instance.onMatchmakingStarted += () => { ResetMenu(); SearchStarted(); };

    arenaButton.pressed += OpenArenaMenu;
    friendListButton.pressed += OpenFriendListMenu;
    // Cancelling disconnects, and the onDisconnect handler above then resets the menu.
    cancelWaitingForFriendResponseButton.pressed += Multiplayer.instance.Disconnect;
  }

  void Update() {
  }

  void OnEnable() {
    // Each enable in the idle arena re-checks whether to show the name prompt or the arena panel.
    if (inArena && state == State.Idle) {
      ShowArenaMenuOrNamePrompt();
    }
  }

  void ShowArenaMenuOrNamePrompt() {
    // Without a player name, the arena panel is hidden and the name prompt shows instead.
    if (string.IsNullOrEmpty(Player.name)) {
      noNameHint.gameObject.SetActive(true);
      arenaMenu.SetActive(false);
    } else {
      arenaMenu.SetActive(true);
      noNameHint.gameObject.SetActive(false);
    }
  }

  void MaybeShowHint() {
    // As SetFriendsList shows it: in the friend list, with friends to challenge.
    hintText.gameObject.SetActive(!inArena && state == State.Idle && !waitingForFriendResponse && playerList.HasFriends() && FBManager.instance.IsLoggedIn());
  }

  void OpenArenaMenu() {
    inArena = true;
    friendUpdater.Stop();
    SetState(State.Idle);
  }

  void OpenFriendListMenu() {
    inArena = false;
    friendUpdater.Start();
    SetState(State.Idle);
    MaybeShowHint();
  }

  enum State {
    Idle,
    Searching,
    Challenged,
    MatchmakingFailed
  }
  State state = State.Idle;

  void SetState(State newState) {
    state = newState;
    // Challenged and MatchmakingFailed show the dialog, Searching turns on search mode, and only
    // Idle shows the friend list controls.
    SetMatchDialog(newState == State.Challenged || newState == State.MatchmakingFailed);
    SetSearchMode(newState == State.Searching);
    SetFriendsList(newState == State.Idle);
  }

  void SearchStarted() {
    SetState(State.Searching);
  }

  void SetFriendsList(bool enabled) {
    // The cancel button and waiting text show only in Idle while a friend's reply is awaited. The
    // invite button shows only in Idle when not waiting and logged in to Facebook.
    cancelWaitingForFriendResponseButtonContainer.SetActive(enabled && waitingForFriendResponse);
    waitingForResponseText.SetActive(enabled && waitingForFriendResponse);
    inviteMoreFriendsButton.SetActive(enabled && !waitingForFriendResponse && FBManager.instance.IsLoggedIn());

    if (waitingForFriendResponse) {
      playerListRoot.SetActive(false);
      hintText.gameObject.SetActive(false);
    } else {
      playerListRoot.SetActive(enabled && FBManager.instance.IsLoggedIn());

      // This branch only shows the challenge hint. Hiding it is left to the waiting branch above
      // and to MaybeShowHint.
      if (enabled && playerList.HasFriends() && FBManager.instance.IsLoggedIn()) {
        hintText.gameObject.SetActive(!waitingForFriendResponse);
        hintText.GetComponent<MenuText>().SetText("%mp_hint_challenge%");
      }
    }
  }

  public MenuText noNameHint;
  void SetMatchDialog(bool enabled) {
    // The name prompt is hidden first and shown again only by ShowArenaMenuOrNamePrompt, when the
    // dialog closes in the arena.
    noNameHint.gameObject.SetActive(false);

    if (matchDialog.activeSelf != enabled) {
      matchDialog.SetActive(enabled);
    }
    acceptObject.gameObject.SetActive(enabled);
    rejectObject.gameObject.SetActive(enabled);
    waitIndicator.SetActive(false);

    // With the dialog closed, the panel matching inArena shows. With it open, both panels are
    // hidden.
    if (!enabled) {
      if (inArena) {
        ShowArenaMenuOrNamePrompt();
        friendListMenu.SetActive(false);
      } else {
        arenaMenu.SetActive(false);
        friendListMenu.SetActive(true);
        noNameHint.gameObject.SetActive(false);
      }
    } else {
      if (arenaMenu.activeSelf != !enabled) {
        arenaMenu.SetActive(!enabled);
      }
      if (friendListMenu.activeSelf != !enabled) {
        friendListMenu.SetActive(!enabled);
      }
    }

    if (randomButtonObject.activeSelf != !enabled) {
      randomButtonObject.SetActive(!enabled);
    }
    // With the Facebook feature off, its button stays hidden in every state.
    if (Constants.facebookFeatureEnabled) {
      if (facebookButtonObject.activeSelf != !enabled) {
        facebookButtonObject.SetActive(!enabled);
      }
    } else {
      facebookButtonObject.SetActive(false);
    }
  }

  void AcceptClicked() {
    // Swaps the buttons for the wait indicator. The next SetState turns the indicator off again.
    acceptObject.gameObject.SetActive(false);
    rejectObject.gameObject.SetActive(false);
    waitIndicator.SetActive(true);
    Multiplayer.instance.AcceptProposedMatch();
  }

  void RejectClicked() {
    acceptObject.gameObject.SetActive(false);
    rejectObject.gameObject.SetActive(false);
    waitIndicator.SetActive(true);
    Multiplayer.instance.RejectProposedMatch();
  }

  void RandomClicked() {
    // The random button toggles. It starts matchmaking when disconnected or after a game ends, and
    // disconnects otherwise.
    if (Multiplayer.instance.isDisconnected || Multiplayer.instance.isAtGameEnd) {
      Multiplayer.instance.StartMatchmaking();
    } else {
      Multiplayer.instance.Disconnect();
    }
  }

  void SetSearchMode(bool enabled) {
    // The label reads cancel while searching and play otherwise. Each call also resets the
    // matching animation and fades the rank sprite while searching.
    if (state == State.Searching) {
      randomText.SetText("%mp_arena_cancel%");
    } else {
      randomText.SetText("%mp_arena_play%");
    }
    searchIndicator.GetComponent<Renderer>().enabled = enabled;

    matchingAnim.SetActive(enabled);
    matchingAnim.GetComponent<MatchingAnimationHandler>().SetToConnecting();
    rankHandler.Faded(enabled);
  }

  void ResetMenu() {
    SetState(State.Idle);
  }

  public GameObject matchingAnim;
  public MPMenuRankHandler rankHandler;
  public MenuText opponentName;

  public void DisplayChallenge(string name) {
    SetState(State.Challenged);

    // With no opponent name, a generic game-found message shows and the name label is cleared.
    // Otherwise the name shows in upper case.
    if (string.IsNullOrEmpty(name)) {
      dialogText.SetText("%mp_gamefound_noname%");
      opponentName.SetText(string.Empty);
    } else {
      dialogText.SetText("%mp_gamefound_namesimple%");
      opponentName.SetText(name.ToUpper());
    }
  }

  void DisplayMatchmakingFailed() {
    SetState(State.MatchmakingFailed);
    // MatchmakingFailed reuses the challenge dialog but hides the accept and reject buttons that
    // SetMatchDialog just showed.
    acceptObject.gameObject.SetActive(false);
    rejectObject.gameObject.SetActive(false);
    dialogText.SetText("%mp_could_not_connect%");
    opponentName.SetText(string.Empty);
  }

  void DisplayFriendJoinVersionMismatch() {
    SetState(State.MatchmakingFailed);
    acceptObject.gameObject.SetActive(false);
    rejectObject.gameObject.SetActive(false);
    dialogText.SetText("%mp_version_mismatch%");
    opponentName.SetText(string.Empty);
  }
}
