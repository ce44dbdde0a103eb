/*
 * An event that pauses play for a fixed number of seconds. Start sets an end time from Time.time,
 * and IsDone passes once that time is exceeded.
 */
using UnityEngine;

public class DelayEvent : GameEvent
{

    private readonly float duration;
    private float endTime = 0;

    public DelayEvent(float duration)
    {
        this.duration = duration;
    }

    public override void Start()
    {
        base.Start();
        this.endTime = Time.time + this.duration;
    }

    public override bool IsDone()
    {
        return Time.time > this.endTime;
    }
}
