public class ViewManagerPopupEvent : GameEvent
{
    private View popup;
    private bool closed;

    public ViewManagerPopupEvent(View popup)
    {
        this.popup = popup;
    }

    public override void Start()
    {
        base.Start();
        ViewManager.instance.ShowPopup(this.popup, () =>
        {
            closed = true;
        });
    }

    // The event, and the pause, last until the popup is closed; EventManager then ends it.
    public override bool IsDone()
    {
        return closed;
    }
}
