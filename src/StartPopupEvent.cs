public class StartPopupEvent : GameEvent
{

    private GamePopup gp;
    private GamePopup.Popup p;

    public StartPopupEvent(GamePopup gp, GamePopup.Popup popup)
    {
        this.gp = gp;
        this.p = popup;
    }

    public override void Start()
    {
        base.Start();
        this.gp.ForcePopup(this.p);
    }

    public override void End()
    {
        base.End();
        this.gp.ForceClose();
    }

    public override bool IsDone()
    {
        return !this.gp.gameObject.activeSelf;
    }
}
