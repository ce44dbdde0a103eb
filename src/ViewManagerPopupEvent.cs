public class ViewManagerPopupEvent : GameEvent
{
    private View popup;

    public ViewManagerPopupEvent(View popup)
    {
        this.popup = popup;
    }

    public override void Start()
    {
        base.Start();
        ViewManager.instance.ShowPopup(this.popup, () =>
        {
            End();
        });
    }
}
