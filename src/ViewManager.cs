/*
 * Decides which screens are visible, using three slots: a base screen, a side menu that slides in
 * beside it, and a popup, with earlier popups kept on a stack underneath. Public calls never
 * change the display directly. They enqueue Command objects that run one at a time: the front
 * command's Start runs when it reaches the front, and Update calls its Continue each frame until
 * it returns false, then starts the next. On the first Update, Init picks the startup screen and
 * popups and then fulfils the initialization promise. ViewStack activates and deactivates views,
 * calls their lifecycle callbacks and raises the change events through this manager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Ralbevel;

public class ViewManager : MonoBehaviour {
    /// <summary>
    /// Set by the first ViewManager to Awake, and later instances destroy themselves.
    /// </summary>
    public static ViewManager instance { get; private set; }

    /// <summary>
    /// Seconds a side menu takes to slide fully in or out.
    /// </summary>
    const float sideMenuRevealDuration = 0.3f;

    [PublicForEditor] public GameView gameViewForStartup;
    [PublicForEditor] public LevelMenu levelMenuForStartup;
    [PublicForEditor] public NoLivesPopup noLivesPopupForStartup;
    [PublicForEditor] public DailyGemPopup dailyGemPopupForStartup;
    [PublicForEditor] public DailyTaskPopup dailyTaskPopupForStartup;
    [PublicForEditor] public AchievementPopup achievementPopupForStartup;
    [PublicForEditor] public LifeManager lifeManagerForStartup;
    [PublicForEditor] public NavButtonContainer navButtonContainer;

    //
    // Events:
    //
    
    public event Action<View, View> onBaseViewChanged = delegate {};
    /// <summary>
    /// Each event starts with an empty delegate, so FireChangeEvent can invoke it without a null
    /// check.
    /// </summary>
    public event Action<View, View> onSideViewChanged = delegate {};
    public event Action<View, View> onPopupViewChanged = delegate {};
    public event Action onAnyViewChanged = delegate {};
    
    /// <summary>
    /// Fulfilled at the end of Init, even if Init throws, so code waiting on initialization always
    /// continues.
    /// </summary>
    private Promise initializationPromise = new Promise();
    public CoroutineTask initialization {
        get {
            return initializationPromise.task;
        }
    }

    //
    // The different views:
    //

    public View currentBaseView {
        get {
            return viewStack.baseView;
        }
    }

    public View currentSideView {
        get {
            return viewStack.sideView;
        }
    }

    public View currentPopupView {
        get {
            return viewStack.popupView;
        }
    }

    // Views are arranged in a vertical stack. At the bottom is the permanently visible base view. Above the base view
    // is a temporarily shown side menu that can slide in left or right. Above the side view is the temporarily shown
    // popup view.
    private const int baseViewIndex = 0;
    private const int sideViewIndex = 1;
    private const int popupViewIndex = 2;
    private ViewStack viewStack;

    /// <summary>
    /// Every popup shown and not yet closed, with its close callback. The top entry is the view in
    /// the popup slot, ShowPopupCommand pushes entries and ClosePopupCommand pops them.
    /// </summary>
    private Stack<PopupStackElement> popupStack = new Stack<PopupStackElement>();

    //
    // Commands:
    //

    // The public methods of this class enqueue commands for changing what is being displayed.
    // commandQueue holds the pending queue. The command at the front is the one that is
    // currently being displayed.
    private Queue<Command> commandQueue = new Queue<Command>();

    //
    // Initialization:
    //

    void Awake() {
        if (instance == null) {
            instance = this;
        } else {
            Debug.LogError("Duplicate ViewManager created. Destroying the newer one.");
            Destroy(gameObject);
        }

        // Each instance gets its own ViewStack bound back to it for firing change events.
        viewStack = new ViewStack(this);
    }
    
    /// <summary>
    /// Each ShowPopup here is queued after the previous one and pushes on top, so the last one
    /// queued is seen first. For example, with no lives and a daily gem due, the gem popup shows
    /// first and closing it reveals the no-lives popup.
    /// </summary>
    private void Init() {
        try {
            // A negative unlocked level sends the player straight into the game view with no
            // startup popups.
            if (Level.unlockedLevel >= 0) {
                SetBaseView(levelMenuForStartup);
                
                if (lifeManagerForStartup.lives == 0) {
                    ShowPopup(noLivesPopupForStartup);
                }
                
                if (DailyGemManager.instance.dailyDiamondDatePassed) {
                    ShowPopup(dailyGemPopupForStartup);
                }                
                
                if (Level.unlockedLevel >= 3) {
                    // Dialy Task
                    if (!DailyTaskTracker.instance.currentTaskRewardConsumed || DailyTaskTracker.instance.currentTaskHasExpiredWithoutPendingReward) {
                        ShowPopup(dailyTaskPopupForStartup);
                    }
                    
                    // Achievements
                    if (EternalAchievementTracker.instance.HasPendingRewards()) {
                        ShowPopup(achievementPopupForStartup);
                    }
                }
            } else {
                SetBaseView(gameViewForStartup);
            }
        } finally {
            initializationPromise.Fulfill();
        }
    }

    //
    // Basic public API:
    //

    public ViewManager SetBaseView(View newBaseView) {
        // A null base view is logged and nothing is queued.
        if (newBaseView == null) {
            Debug.LogError("Base view may not be set to null");
            return this;
        }

        EnqueueCommand(new SetBaseViewCommand(this, newBaseView));
        return this;
    }

    public ViewManager RevealLeftSideView(View view) {
        // Any open side menu slides shut first. If the base view is already at x 0, that command
        // finishes on its first Continue and the reveal starts at once.
        EnqueueCommand(new HideSideViewCommand(this));
        // Direction 1 moves the base view to positive x, which leaves the side menu on its left.
        EnqueueCommand(new RevealSideViewCommand(this, view, 1f));
        return this;
    }

    public ViewManager RevealRightSideView(View view) {
        EnqueueCommand(new HideSideViewCommand(this));
        EnqueueCommand(new RevealSideViewCommand(this, view, -1f));
        return this;
    }

    public ViewManager CloseSideView() {
        EnqueueCommand(new HideSideViewCommand(this));
        return this;
    }

    public ViewManager ShowPopup(View view) {
        // A no-op callback lets ClosePopupCommand always invoke onClose without a null check.
        EnqueueCommand(new ShowPopupCommand(this, view, () => {}));
        return this;
    }
    
    public ViewManager ShowPopup(View view, Action whenClosed) {
        CoroutineTask task;
        ShowPopup(view, out task);
        // whenClosed is attached to the task that completes when this popup is popped.
        task.AfterSuccessOrFailure(whenClosed);
        return this;
    }
    
    public ViewManager ShowPopup(View view, out CoroutineTask whenClosed) {
        // Fulfill the onClosed promise when this popup has closed
        Promise onClosed = new Promise();
        whenClosed = onClosed.task;
        // The promise is fulfilled when ClosePopupCommand pops this popup, including when
        // CloseAllPopups does so.
        EnqueueCommand(new ShowPopupCommand(this, view, onClosed.Fulfill));
        return this;
    }

    public ViewManager ClosePopup() {
        EnqueueCommand(new ClosePopupCommand(this));
        return this;
    }

    public ViewManager CloseAllPopups() {
        EnqueueCommand(new CloseAllPopupsCommand(this));
        return this;
    }

    public ViewManager Wait(double duration) {
        // The deadline is fixed in wall-clock Unix seconds when the call is made, not when the
        // command reaches the front. Wait(2) queued behind a 0.3 s slide therefore pauses for only
        // about 1.7 s after the slide.
        double timestamp = TimeUtils.GetCurrentUnixTimestampSeconds() + duration;
        EnqueueCommand(new WaitCommand(timestamp));
        return this;
    }

    //
    // Core functionality:
    //

    // If the command queue was empty, start the command immediately. Otherwise, defer starting until
    // the queue is ready to handle the command (in Update()).
    private void EnqueueCommand(Command cmd) {
        commandQueue.Enqueue(cmd);
        // When this command is alone in the queue it starts now, and Update calls its Continue on
        // the next frame. Otherwise Update starts it after the commands ahead of it finish.
        if (commandQueue.Count == 1) {
            cmd.Start();
        }
    }

    void Update() {
        // Init runs on the first Update, and once the promise completes it does not run again.
        // Commands it queues are processed by the loop below in the same frame.
        if (!initializationPromise.task.hasCompleted) {
            Init();
        }
    
        // Instant commands return false on their first Continue, so a run of them is applied and
        // dequeued within one frame. The loop stops at the first command that still needs time.
        while (commandQueue.Count > 0 && !commandQueue.Peek().Continue()) {
            commandQueue.Dequeue();
            if (commandQueue.Count > 0) {
                commandQueue.Peek().Start();
            }
        }
    }

    // Used by ViewStack to fire the event that the foreground view changed
    private void FireChangeEvent(int index, View oldView, View newView) {
        // The index picks the slot-specific event, and onAnyViewChanged fires after every change.
        switch(index) {
            case baseViewIndex:
                onBaseViewChanged(oldView, newView);
                break;
            case sideViewIndex:
                onSideViewChanged(oldView, newView);
                break;
            case popupViewIndex:
                onPopupViewChanged(oldView, newView);
                break;
        }
        onAnyViewChanged();
    }

    /// <summary>
    /// Changes only the x coordinate and keeps y and z as they were.
    /// </summary>
    private static void SetX(Transform t, float x) {
        Vector3 pos = t.position;
        pos.x = x;
        t.position = pos;
    }

    // Computes the x-coordinate the base view would need to be in to be correctly lined up with the side view, assuming that
    // the base view is 0,0,0 and the side view is to the left if direction is 1 or the right if the direction is -1.
    private static float GetBaseViewLocationGivenSideView(View baseView, View sideView, float direction) {
        // Places the two views edge to edge. With widths 12.5 and 7.5, xDelta is 10, so a side
        // view at x 0 and direction 1 gives base x 10, and both edges meet at 3.75.
        float xDelta = (baseView.GetViewWidth() + sideView.GetViewWidth()) / 2f;
        float sideX = sideView.transform.position.x;
        return sideX + direction * xDelta;
    }

    //
    // The view stack:
    //
    
    private class ViewStack {
        private ViewManager viewManager;
        /// <summary>
        /// Slots are indexed by baseViewIndex, sideViewIndex and popupViewIndex, and null marks an
        /// empty slot.
        /// </summary>
        private View[] stack = new View[3];
        
        public ViewStack(ViewManager viewManager) {
            this.viewManager = viewManager;
        }

        public View baseView {
            get {
                return stack[baseViewIndex];
            }
        }

        public View sideView {
            get {
                return stack[sideViewIndex];
            }
        }

        public View popupView {
            get {
                return stack[popupViewIndex];
            }
        }

        public void SetView(int index, View newView) {
            // Setting the view already in the slot does nothing, so no callbacks or events fire.
            if (stack[index] == newView) {
                return;
            }

            // The old view is deactivated while it still occupies the slot, so its WasBackgrounded
            // and WasHidden calls and the new foreground's WasForegrounded see the stack before
            // the swap.
            Hide(index);

            View oldView = stack[index];
            stack[index] = newView;

            if (oldView != null) {
                oldView.WasRemoved();
            }

            // wasJustAdded makes WasAdded fire even when the new view stays inactive because a
            // popup covers it.
            ShowUnlessObscured(index, true);
            viewManager.FireChangeEvent(index, oldView, newView);
        }

        public void Hide(int index) {
            View view = stack[index];
            // Only an active view is affected, and it gets WasBackgrounded first only if it was
            // the topmost one.
            if (view != null && view.gameObject.activeSelf) {
                if (TopmostActiveIndex() == index) {
                    view.WasBackgrounded();
                }
                view.gameObject.SetActive(false);
                view.WasHidden();

                // If no slot is active, TopmostActiveIndex falls back to the base slot, whose view
                // may be the one just hidden: only an active view is foregrounded.
                View foreground = stack[TopmostActiveIndex()];
                if (foreground != null && foreground.gameObject.activeSelf) {
                    foreground.WasForegrounded();
                }
            }
        }

        public void ShowUnlessObscured(int index, bool wasJustAdded = false) {
            View view = stack[index];
            if (view != null && !view.gameObject.activeSelf) {
                // The current foreground view is backgrounded before the new view is activated.
                View foreground = stack[TopmostActiveIndex()];
                if (foreground != null) {
                    foreground.WasBackgrounded();
                }
                
                bool canShow = CanShow(index);
                // The view is activated only when CanShow allows it, and otherwise it stays
                // inactive.
                view.gameObject.SetActive(canShow);
                if (wasJustAdded) {
                    view.WasAdded();
                }
                if (canShow) {
                    view.WasShown();
                    if (TopmostActiveIndex() == index) {
                        view.WasForegrounded();
                    }
                }
            }
        }

        // The base and side views cannot be shown while the popup view is shown.
        private bool CanShow(int index) {
            if (index == baseViewIndex || index == sideViewIndex) {
                int topIndex = TopmostActiveIndex();
                // Both tests reduce to topIndex <= 1, so base and side are shown unless the popup
                // slot is active. With a popup up, topIndex is 2 and the result is false.
                return topIndex <= baseViewIndex || !(topIndex > sideViewIndex);
            }
            return true;
        }

        // Returns the active view with the highest index
        private int TopmostActiveIndex() {
            for (int i = stack.Length - 1; i >= 0; i--) {
                if (stack[i] != null && stack[i].gameObject.activeSelf) {
                    return i;
                }
            }
            // Reached when no slot is active.
            return baseViewIndex;
        }
    }

    //
    // Commands in the queue:
    //

    // Command is an internal data type that represents an operation that may take time. The Start() method should have
    // an immediate effect of starting the operation. The command is thrown out after Continue() returns false, which may mean
    // immediately after the first time the command is asked to continue, or maybe many frames later.
    private abstract class Command {
        public virtual void Start() {}
        /// <summary>
        /// Returns true to stay at the front of the queue, and false to be dequeued.
        /// </summary>
        public abstract bool Continue();
    }

    // InstantCommand sets the effect of the command in Start(), and neglects to give the command any duration.
    private abstract class InstantCommand : Command {
        public abstract override void Start();
        /// <summary>
        /// Returning false on the first call makes Update dequeue the command in the same frame it
        /// started.
        /// </summary>
        public override bool Continue() {return false;}
    }

    //
    // Commands:
    //
    private class WaitCommand : Command {
        private double timestamp;
        
        public WaitCommand(double timestamp) {
            this.timestamp = timestamp;
        }
    
        public override bool Continue() {
            // Keeps the queue blocked until the wall clock passes the stored deadline.
            return TimeUtils.GetCurrentUnixTimestampSeconds() < timestamp;
        }
    }
    
    private class RevealSideViewCommand : Command {
        ViewManager viewManager;
        View newSideView;
        float direction;
        float destinationX;
        float startTime;

        public RevealSideViewCommand(ViewManager viewManager, View newSideView, float direction) {
            this.viewManager = viewManager;
            this.newSideView = newSideView;
            this.direction = direction;
        }

        public override void Start() {
            // The destination comes from the current base view and the new side view's own
            // position, and is computed before the side view enters the stack.
            this.destinationX = GetBaseViewLocationGivenSideView(viewManager.viewStack.baseView, newSideView, direction);
            this.startTime = Time.time;
            // The side view enters its slot immediately, before the base view starts to slide.
            viewManager.viewStack.SetView(sideViewIndex, newSideView);
        }
        
        public override bool Continue() {
            // The slide always starts from x 0, and Mathf.Lerp clamps the fraction to 1, so after
            // 0.3 s x equals destinationX exactly.
            float x = Mathf.Lerp(0, destinationX, (Time.time - startTime) / sideMenuRevealDuration);
            SetX(viewManager.viewStack.baseView.transform, x);
            // Nav buttons follow the base view only while no popup is up. The popup commands move
            // them on their own.
            if (viewManager.viewStack.popupView == null) {
                SetX(viewManager.navButtonContainer.transform, x);
            }

            // Exact comparison works because Lerp from 0 with a fraction clamped to 1 yields
            // destinationX itself.
            if (x == destinationX) {
                return false;
            }

            return true;
        }
    }

    private class HideSideViewCommand : Command {
        ViewManager viewManager;
        float startX;
        float startTime;

        public HideSideViewCommand(ViewManager viewManager) {
            this.viewManager = viewManager;
        }

        public override void Start() {
            // Starts from wherever the base view is. If it is already at 0, the first Continue
            // finishes the command.
            startX = viewManager.viewStack.baseView.transform.position.x;
            startTime = Time.time;
        }
        
        public override bool Continue() {
            float x = Mathf.Lerp(startX, 0, (Time.time - startTime)/sideMenuRevealDuration);
            SetX(viewManager.viewStack.baseView.transform, x);
            if (viewManager.viewStack.popupView == null) {
                SetX(viewManager.navButtonContainer.transform, x);
            }

            if (x == 0) {
                // The side slot is cleared only after the slide ends, so the menu stays visible
                // while it slides away.
                Finish();
                return false;
            }

            return true;
        }

        private void Finish() {
            viewManager.viewStack.SetView(sideViewIndex, null);
        }
    }

    private class SetBaseViewCommand : InstantCommand {
        ViewManager viewManager;
        View newBaseView;

        public SetBaseViewCommand(ViewManager viewManager, View newBaseView) {
            this.viewManager = viewManager;
            this.newBaseView = newBaseView;
        }

        public override void Start() {
            float xPos;
            if (viewManager.viewStack.sideView != null) {
                // A positive base x means a menu opened with direction 1 is showing, so the new
                // base view is placed on the same side. Mathf.Sign returns 1 for 0.
                float direction = Mathf.Sign(viewManager.viewStack.baseView.transform.position.x);
                xPos = GetBaseViewLocationGivenSideView(newBaseView, viewManager.viewStack.sideView, direction);
            } else {
                xPos = 0;
            }
            // The new view is positioned before it enters the stack, so it appears already in
            // place.
            SetX(newBaseView.transform, xPos);
            viewManager.viewStack.SetView(baseViewIndex, newBaseView);
        }
    }

    private class ShowPopupCommand : InstantCommand {
        ViewManager viewManager;
        View newPopupView;
        Action onCloseCallback;

        public ShowPopupCommand(ViewManager viewManager, View newPopupView, Action onCloseCallback) {
            this.viewManager = viewManager;
            this.newPopupView = newPopupView;
            this.onCloseCallback = onCloseCallback;
        }

        public override void Start() {
            // Only the first popup hides the base and side views and moves the nav buttons to 0.
            // Later popups stack on top without repeating this.
            if (viewManager.popupStack.Count == 0) {
                viewManager.viewStack.Hide(baseViewIndex);
                viewManager.viewStack.Hide(sideViewIndex);
                SetX(viewManager.navButtonContainer.transform, 0);
            }

            // The earlier popup leaves the slot and gets WasRemoved, but stays in popupStack so
            // closing this one brings it back.
            viewManager.popupStack.Push(new PopupStackElement() { popupView = newPopupView, onClose = onCloseCallback });
            viewManager.viewStack.SetView(popupViewIndex, newPopupView);
        }
    }

    private class ClosePopupCommand : InstantCommand {
        ViewManager viewManager;

        public ClosePopupCommand(ViewManager viewManager) {
            this.viewManager = viewManager;
        }

        public override void Start() {
            // With no popups open, closing does nothing and calls no callback.
            if (viewManager.popupStack.Count == 0) {
                return;
            }

            // The closed popup's callback runs before the slot changes.
            viewManager.popupStack.Pop().onClose();

            if (viewManager.popupStack.Count > 0) {
                View newTopPopupView = viewManager.popupStack.Peek().popupView;
                // The popup underneath goes back into the slot and gets WasAdded again.
                viewManager.viewStack.SetView(popupViewIndex, newTopPopupView);
            } else {
                viewManager.viewStack.SetView(popupViewIndex, null);
                // When the last popup closes, base and side are shown again, and the nav buttons
                // move to the base view's x so an open side menu stays lined up.
                viewManager.viewStack.ShowUnlessObscured(baseViewIndex);
                viewManager.viewStack.ShowUnlessObscured(sideViewIndex);
                SetX(viewManager.navButtonContainer.transform, viewManager.viewStack.baseView.transform.position.x);
            }
        }
    }

    private class CloseAllPopupsCommand : InstantCommand {
        ViewManager viewManager;

        public CloseAllPopupsCommand(ViewManager viewManager) {
            this.viewManager = viewManager;
        }

        public override void Start() {
            // Pops one popup per pass, top first, and calls each close callback. With three
            // popups, the two underneath each briefly return to the slot before being closed.
            while (viewManager.popupStack.Count > 0) {
                new ClosePopupCommand(viewManager).Start();
            }
        }
    }

    /// <summary>
    /// One popupStack entry: the popup view and the callback run when it is popped.
    /// </summary>
    private struct PopupStackElement {
        public View popupView;
        public Action onClose;
    }
}
