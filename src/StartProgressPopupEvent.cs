/// <summary>
/// Uses only the base behaviour: it pauses play, then unpauses on the next update.
/// </summary>
public class StartProgressPopupEvent : GameEvent
{

    public StartProgressPopupEvent()
    {
    }
}
