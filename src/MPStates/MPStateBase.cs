/*
 * Shared base for every multiplayer state. It holds the service bundle, gives shortcut properties
 * to it, and ties timers, event subscriptions and RPC listeners to the state's lifetime. A state
 * begins in Start, is ticked by Update, and leaves through ChangeState, which passes itself and
 * its successor to actions.ChangeState. Each helper adds its cleanup to onStateExited, so when
 * StateExited runs, pending deadlines are cancelled and listeners are detached. Async callbacks
 * that check stateHasBeenExited then do nothing.
 */
using System;
using Ralbevel;
using UnityEngine;

namespace MPStates {
    public abstract class MPStateBase : MPState {
        /// <summary>
        /// The same deps object is passed to every successor state, so all states share the same
        /// service instances.
        /// </summary>
        public Dependencies deps { get; private set; }
        public string name { get; private set; }

        protected MPStateBase(Dependencies deps) {
            this.deps = deps;
            this.name = GetType().Name;
        }

        protected Actions actions {
            get { return deps.actions; }
        }
        protected MultiplayerMatchInfoRecorder matchInfoRecorder {
            get { return deps.matchInfoRecorder; }
        }
        protected RoomStateTracker roomStateTracker {
            get { return deps.roomStateTracker; }
        }
        protected LobbyStatusMaintainer lobby {
            get { return deps.lobby; }
        }
        protected Backend backend {
            get { return deps.backend; }
        }
        protected MatchmakingBlacklist matchmakingBlacklist {
            get { return deps.matchmakingBlacklist; }
        }
        protected Friends friends {
            get { return deps.friends; }
        }

        /// <summary>
        /// Set once by StateExited and never cleared. Async callbacks check it so that a late
        /// result cannot drive a state that is no longer current.
        /// </summary>
        public bool stateHasBeenExited { get; private set; }
        /// <summary>
        /// Starts with an empty handler so that invoking it never hits null; the helpers below
        /// append their cleanup here.
        /// </summary>
        protected event Action onStateExited = () => {};

        public virtual void Start() {}

        public virtual void Update() {}

        /// <summary>
        /// Moves to Idle, whose Start drops the room and the lobby.
        /// </summary>
        protected void Disconnect() {
            ChangeState(new Idle(deps));
        }

        protected void ChangeState(MPState newState) {
            this.deps.actions.ChangeState(this, newState);
        }

        /// <summary>
        /// Starts a real-time delay for the deadline's remaining time that moves to Idle. The
        /// cancel action it returns runs on exit, so the timeout only matters while this state is
        /// current.
        /// </summary>
        protected void DisconnectIfNotTransitionedByDeadline(Deadline deadline) {
            Action disconnectIfDeadlineExpires = TimeUtils.CancellableRealTimeDelay(deadline.timeLeft, this.Disconnect);
            onStateExited += disconnectIfDeadlineExpires;
        }

        /// <summary>
        /// Works like the Idle timeout, but falls back to a fresh Matchmaking state. Matchmade
        /// games use it so that a stalled opponent sends the player back to searching rather than
        /// out of multiplayer.
        /// </summary>
        protected void ReturnToMatchmakingIfNotTransitionedByDeadline(Deadline deadline) {
            Action returnIfDeadlineExpires = TimeUtils.CancellableRealTimeDelay(deadline.timeLeft, () => {
                ChangeState(new Matchmaking(deps));
            });
            onStateExited += returnIfDeadlineExpires;
        }

        /// <summary>
        /// If the opponent is already gone, the action is deferred through ScheduleSyncFunction
        /// instead of run inline, and it is skipped if the state has exited by then. Otherwise it
        /// is subscribed to onOtherPlayerLeft and unsubscribed on exit.
        /// </summary>
        protected void IfOpponentHasLeftOrLeaves(Action action) {
            if (!roomStateTracker.bothPlayersInRoom) {
                CoroutineTask.ScheduleSyncFunction(() => {
                    if (!stateHasBeenExited) {
                        action();
                    }
                });
            } else {
                roomStateTracker.onOtherPlayerLeft += action;
                onStateExited += () => {
                    roomStateTracker.onOtherPlayerLeft -= action;
                };
            }
        }

        /// <summary>
        /// Attaches the action to the room RPC and detaches it on exit. If the state has already
        /// exited, nothing is attached and only a warning is logged.
        /// </summary>
        protected void ListenUntilTransitioned<T>(RoomRpc<T> rpc, Action<T> action) {
            if (!stateHasBeenExited) {
                rpc.AttachListener(action);
                onStateExited += () => {
                    rpc.DetachListener(action);
                };
            } else {
                Debug.LogWarning("ListenUntilTransitioned called when already transitioned out of state");
            }
        }

        /// <summary>
        /// The flag is set before the cleanup handlers run, so any callback triggered during
        /// cleanup already sees the state as exited.
        /// </summary>
        public void StateExited() {
            stateHasBeenExited = true;
            onStateExited();
        }
	}
}
