/*
 * Holds the current multiplayer state and is the single entry point between the game UI and the
 * state machine. Awake builds one Dependencies object for the states and starts in Idle, and
 * Update forwards each frame to whichever state is current. UI calls are routed through
 * WithRequiredState and ignored in the wrong state, while states request transitions through
 * ActionsImpl. Every transition runs exit, events, start and analytics in ChangeState, and the
 * events drive gameController and other listeners.
 */
using System;
using Ralbevel;
using UnityEngine;
using MPStates;

public class Multiplayer : MonoBehaviour
{
	public delegate void OnMatchFound(string opponentName);

	public GameController gameController;
	public RoomStateTracker roomStateTracker;

	/// <summary>
	/// Each event starts with an empty delegate so it can be raised without a null check.
	/// </summary>
	public event Action onDisconnect = delegate {};
	public event Action onMidGameDisconnect = delegate {};
	public event Action onMatchmakingStarted = delegate {};
	public event Action onMatchmakingFailed = delegate {};
	public event Action onWaitingForResponseFromFriend = delegate {};
	public event Action onFriendJoinVersionMismatch = delegate {};
	public event OnMatchFound onWaitingToAcceptMatchOrInvite = delegate {};
	public event Action onNoLongerWaitingForBothToAcceptMatch = delegate {};
	public event Action onGameStarted = delegate {};
	public event Action<MultiplayerMatchInfo.Outcome> onGameEnded = delegate {};
	public event Action<MultiplayerMatchInfo> onGameResultsAvailable = delegate {};
	
	MPState state;
	MultiplayerMatchInfoRecorder matchInfoRecorder;
	/// <summary>
	/// Set on entering InGame and cleared when results are shown or the player disconnects; it
	/// decides whether a disconnect counts as mid-game.
	/// </summary>
	bool gameUiRunning;
	
	public static Multiplayer instance { get; private set; }
	
	void Awake()
	{
		instance = this;
		
		new MultiplayerPlayerStatsTracker().ListenTo(this);

		var actions = new ActionsImpl(this);
		matchInfoRecorder = new MultiplayerMatchInfoRecorder();

		// States hand these same deps to the states they create, so the recorder, blacklist and
		// tracker carry over between states.
		var deps = new Dependencies(actions, matchInfoRecorder, roomStateTracker, LobbyStatusMaintainer.instance, Backend.instance, new MatchmakingBlacklist(), Friends.instance);
		state = new Idle(deps);

		// On the results screen a dropped connection is shown as the opponent leaving, so the
		// results stay up; in any other state it disconnects.
		roomStateTracker.onConnectionLostAbruptly += () =>
		{
			if (state is ViewingGameResults)
				((ViewingGameResults)state).OpponentLeft();
			else
				Disconnect();
		};

		onGameStarted += gameController.OnStartMultiplayerGame;
		// Handlers run in the order they were added, so the opponent-left flag is cleared before
		// the game is ended.
		onGameEnded += (_) => gameController.SetOpponentHasLeft(false);
		onGameEnded += gameController.EndMultiplayerGame;
		onGameResultsAvailable += gameController.ShowMultiplayerGameResults;
		onMidGameDisconnect += gameController.EndMultiplayerGameDueToMidGameDisconnect;
	}
	
	void ChangeState(MPState newState)
	{
		var oldState = state;
		
		// Order of operations: I want the old state to receive StateExited(), then the
		// Multiplayer object to be notified (so UI code doesn't think we're in the new state), then
		// the new state to receive Start(). But if in the middle of StateExited or the Multiplayer
		// notification code, MPState.Start() is called, we need to abort this StateChange and defer to
		// it.
		oldState.StateExited();

		state = newState;
		Debug.Log("MP state " + oldState.name + " -> " + newState.name);
		
		FireStateChangeEvents(oldState, newState);
		
		// If a handler above already moved to yet another state, this newState has been superseded
		// and must not be started.
		if (state == newState)
			newState.Start();
		
		UpdateAnalyticsAfterStateChanged(oldState, newState);
	}

	void Update()
	{
		state.Update();
	}

	#region Outgoing Signals
	
	/// <summary>
	/// Idle is the disconnected state. These flags test the state's type, so subclasses count too.
	/// </summary>
	public bool isDisconnected { get { return state is Idle; } }
	public bool isWaitingForBothToAcceptMatch { get { return state is WaitingForBothToAcceptMatchmadeMatch; } }
	public bool isMatchmaking { get { return state is Matchmaking; } }
	public bool isAtGameEnd { get { return state is ViewingGameResults; } }
	
	void UpdateAnalyticsAfterStateChanged(MPState oldState, MPState newState)
	{
		Analytics.instance.MultiplayerStateChanged(oldState.name, newState.name);

		// Game start and end are logged only when crossing the InGame boundary, and leaving
		// straight to Idle counts as a disconnect.
		if (TransitionedToNewStateType<InGame>(oldState, newState))
		{
			Analytics.instance.MultiplayerGameStart(((InGame)newState).matchType.ToString());
		}
		else if (TransitionedAwayFromStateType<InGame>(oldState, newState))
		{
			bool disconnected = newState is Idle;
			Analytics.instance.MultiplayerGameEnd(matchInfoRecorder.matchInfo, disconnected);
		}
	}
	
	void FireStateChangeEvents(MPState oldState, MPState newState)
	{
		// Checked on its own, ahead of the chain below, so it can fire together with one of those
		// events.
		if (TransitionedAwayFromStateType<WaitingToAcceptState>(oldState, newState))
			onNoLongerWaitingForBothToAcceptMatch();
		
		// At most one branch of this chain runs per transition, so when a state type matches more
		// than one check, the first match wins.
		if (newState is Idle)
		{
			// A disconnect while the game UI is running also ends the game through
			// onMidGameDisconnect, which fires before the general onDisconnect.
			if (gameUiRunning)
			{
				gameUiRunning = false;
				onMidGameDisconnect();
			}
			
			onDisconnect();
		}
		else if (TransitionedToNewStateType<Matchmaking>(oldState, newState))
			onMatchmakingStarted();
		else if (TransitionedToNewStateType<WaitingToAcceptState>(oldState, newState))
			onWaitingToAcceptMatchOrInvite(((WaitingToAcceptState)newState).opponentName);
		else if (TransitionedToNewStateType<MatchmakingFailed>(oldState, newState))
			onMatchmakingFailed();
		else if (TransitionedToNewStateType<WaitingForResponseFromFriend>(oldState, newState))
			onWaitingForResponseFromFriend();
		else if (TransitionedToNewStateType<FriendJoinVersionMismatch>(oldState, newState))
			onFriendJoinVersionMismatch();
		else if (TransitionedToNewStateType<InGame>(oldState, newState))
		{
			gameUiRunning = true;
			onGameStarted();
		}
		else if (TransitionedToNewStateType<OutcomeBecameAvailable>(oldState, newState))
			onGameEnded(matchInfoRecorder.matchInfo.outcome);
		else if (TransitionedToNewStateType<ViewingGameResults>(oldState, newState))
		{
			gameUiRunning = false;
			onGameResultsAvailable(matchInfoRecorder.matchInfo);
		}
	}
	
	/// <summary>
	/// Only a change from a non-T state into a T state counts. Moving between two T states does
	/// not, so InGame to InGame fires nothing.
	/// </summary>
	bool TransitionedToNewStateType<T>(MPState oldState, MPState newState)
	{
		return !(oldState is T) && newState is T;
	}
	
	bool TransitionedAwayFromStateType<T>(MPState oldState, MPState newState)
	{
		return oldState is T && !(newState is T);
	}
	
	#endregion
	#region Incoming Signals

	public void Disconnect()
	{
		// In Idle already, nothing happens and no events fire.
		if (!(state is Idle))
			ChangeState(new Idle(state.deps));
	}
	
	public void InviteFriendToPlay(Friends.Friend friend)
	{
		if (!friend.canInvite)
		{
			Debug.LogWarning("Friend is in a state where we cannot invite them.");
			return;
		}
		
		if (!canFriendJoinFromThisState)
		{
			Debug.LogWarning("Cannot invite friend from state " + state.name);
			return;
		}
		
		friend.sendingInvite = true;
		
		Backend.instance.SendPushNotification(friend, Backend.PushNotificationType.Invite)
			.WhenComplete(() =>
			{
				friend.sendingInvite = false;

				// Re-checked because the state may have changed while the notification was being
				// sent.
				if (canFriendJoinFromThisState)
					ChangeState(new WaitingForResponseFromFriend(state.deps, friend.publicId));
				else
					Debug.LogWarning("State changed before invite sent. Current state: " + state.name);
			},
			(e) =>
			{
				friend.sendingInvite = false;
				friend.ClearNotifyRateLimiter();
				Debug.LogError("Error sending notification to friend with publicId=" + friend.publicId + ": " + e);
				Disconnect();
			});
	}
	
	public void DisplayInviteFromFriend(Friends.Friend friend, MultiplayerVersion friendMultiplayerVersion)
	{
		if (!canFriendJoinFromThisState)
		{
			Debug.LogWarning("Not showing invite from friend because we're in state " + state.name);
			return;
		}
		
		// The state changes before the invite is shown, so the UI already sees
		// ViewingInviteFromFriend.
		ChangeState(new ViewingInviteFromFriend(state.deps, friend, friendMultiplayerVersion));
		gameController.DisplayInviteFromFriend(friend);
	}
	
	public void FriendOpenedInvite(Friends.Friend friend, bool accepted)
	{
		WithRequiredState<WaitingForResponseFromFriend>((state) =>
		{
			// An answer from any friend other than the one being waited for is logged and ignored.
			if (state.friendPublicId == friend.publicId)
			{
				if (accepted)
					state.FriendAcceptedInvite();
				else
					state.FriendRejectedInvite();
			}
			else
			{
				Debug.LogWarning("Friend " + friend.publicId + " opened invite but was waiting for " + state.friendPublicId);
			}
		});
	}
	
	public void StartMatchmaking()
	{
		if (!(state is Matchmaking))
			ChangeState(new Matchmaking(state.deps));
	}
	
	public void CancelMatchmaking()
	{
		// Cancelling outside Matchmaking is ignored rather than disconnecting.
		WithRequiredState<Matchmaking>((_) => Disconnect());
	}
	
	public void AcceptProposedMatch()
	{
		WithRequiredState<WaitingToAcceptState>((state) => state.AcceptMatch());
	}
	
	public void RejectProposedMatch()
	{
		WithRequiredState<WaitingToAcceptState>((state) => state.RejectMatch());
	}
	
	public void LocalPlayerMadeWord(string word, int newScore)
	{
		WithRequiredState<InGame>((state) => state.LocalPlayerMadeWord(word, newScore));
	}
	
	public void BlockAdded(int x, int y)
	{
		WithRequiredState<InGame>((state) => state.LocalPlayerBlockAdded(x, y));
	}
	
	public void BlockRemoved(int x, int y)
	{
		WithRequiredState<InGame>((state) => state.LocalPlayerBlockRemoved(x, y));
	}
	
	public void LocalPlayerLost()
	{
		WithRequiredState<InGame>((state) => state.LocalPlayerLost());
	}
	
	public void AgreeOrRequestRematch()
	{
		WithRequiredState<ViewingGameResults>((state) => state.AgreeToRematch());
	}
	
	void WithRequiredState<T>(Action<T> action) where T : MPState
	{
		// Calls made in the wrong state are logged as warnings and dropped, so UI input that
		// arrives after a transition is not applied to the new state.
		if (state is T)
			action((T)state);
		else
			Debug.LogWarning("Ignoring action, required state " + typeof(T).Name + " but was in state " + state.name);
	}

	/// <summary>
	/// Invites can be sent or shown only when idle, already viewing an invite, or matchmaking.
	/// </summary>
	bool canFriendJoinFromThisState { get { return state is Idle || state is ViewingInviteFromFriend || state is Matchmaking; }}
	
	#endregion

	/// <summary>
	/// Gives states a narrow way to change the current state and to drive gameController for level
	/// setup and opponent moves.
	/// </summary>
	class ActionsImpl : Actions
	{
		Multiplayer mp;
		
		public ActionsImpl(Multiplayer mp)
		{
			this.mp = mp;
		}
		
		public void ChangeState(MPState expectedOldState, MPState newState)
		{
			// A state that has already been exited cannot change state; the call is logged as an
			// error and ignored.
			if (mp.state == expectedOldState)
				mp.ChangeState(newState);
			else
				UnityEngine.Debug.LogError("State called ChangeState after it had already been exited!");
		}

		public string GenerateLevel(bool isLocalBotGame)
		{
			// Loads a game first and then returns gameController's level for it; bot states pass
			// true.
			mp.gameController.LoadMultiplayerGame(isLocalBotGame);
			return mp.gameController.GetLevel();
		}

		public void ReceiveLevel(string levelData)
		{
			// Receiving a level loads a non-bot game before applying the received blocks.
			mp.gameController.LoadMultiplayerGame(false);
			mp.gameController.SetLevelBlocks(levelData);
		}

		public void DropLettersForWordMadeByOpponent(string word)
		{
			mp.gameController.AddLetters(word);
		}

		public void AddOpponentBlock(short x, short y)
		{
			mp.gameController.AddOpponentBlock(x, y);
		}

		public void RemoveOpponentBlock(short x, short y)
		{
			mp.gameController.RemoveOpponentBlock(x, y);
		}

		public void IndicateOtherPlayerHasLeftAfterMatch()
		{
			mp.gameController.SetOpponentHasLeft(true);
		}
	}
}
