/// <summary>
/// Pauses and disables play on start, and leaves it that way after ending.
/// </summary>
public class LeavePausedEvent : GameEvent
{
    public LeavePausedEvent()
    {
        unpauseWhenDone = false;
    }

    public override bool IsDone()
    {
        return true;
    }
}
