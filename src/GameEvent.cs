/*
 * Base class for the events EventManager runs. Start pauses the clock and disables play. End
 * reverses both only when unpauseWhenDone is set. The default IsDone ends the event on the next
 * update.
 */
using UnityEngine;

public class GameEvent
{
    private bool _active = false;
    protected bool unpauseWhenDone = true;

    public virtual void Start()
    {
        CurrentGame.paused = true;
        CurrentGame.disabled = true;
        _active = true;
    }

    public virtual void Update()
    { }

    public virtual void End()
    {
        if (unpauseWhenDone)
        {
            CurrentGame.paused = false;
            CurrentGame.disabled = false;
        }
        _active = false;
    }

    public virtual bool IsActive()
    {
        return _active;
    }

    public virtual bool IsDone()
    {
        return true;
    }
}
