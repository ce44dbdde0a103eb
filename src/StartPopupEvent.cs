/// <summary>
/// Pauses play while it forces the given popup open. The event is done once the popup object is
/// inactive; End then unpauses and force-closes the popup.
/// </summary>
public class StartPopupEvent : GameEvent
{

    private GamePopup gamePopup;
    private GamePopup.Popup popup;

    public StartPopupEvent(GamePopup gamePopup, GamePopup.Popup popup)
    {
        this.gamePopup = gamePopup;
        this.popup = popup;
    }

    public override void Start()
    {
        base.Start();
        this.gamePopup.ForcePopup(this.popup);
    }

    public override void End()
    {
        base.End();
        this.gamePopup.ForceClose();
    }

    public override bool IsDone()
    {
        return !this.gamePopup.gameObject.activeSelf;
    }
}
