/*
 * Fans every analytics call out to a fixed array of backends, in array order. Each backend's call
 * is wrapped separately in Exceptions.LogAndSwallowExceptions. Timed events are combined into one
 * CompositeTimedEvent whose End forwards to every per-backend event that was started.
 */
using System.Collections.Generic;

internal class CompositeAnalyticsBackend : AnalyticsBackend
{
    public CompositeAnalyticsBackend(AnalyticsBackend[] backends)
    {
        this.backends = backends;
    }

    public void LogEvent(
        string eventName,
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        foreach (AnalyticsBackend backend in backends)
        {
            Exceptions.LogAndSwallowExceptions(() => backend.LogEvent(eventName, eventParams));
        }
    }

    public TimedAnalyticsEvent StartTimedEvent(
        string eventName,
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        // A slot stays null for any backend whose StartTimedEvent threw, and
        // CompositeTimedEvent.End skips those nulls.
        var events = new TimedAnalyticsEvent[backends.Length];
        for (var i = 0; i < backends.Length; i++)
        {
            Exceptions.LogAndSwallowExceptions(
                () => events[i] = backends[i].StartTimedEvent(eventName, eventParams));
        }
        return new CompositeTimedEvent(events);
    }

    public void HandleLogMessage(string logString, string stackTrace, UnityEngine.LogType type)
    {
        foreach (AnalyticsBackend backend in backends)
        {
            Exceptions.LogAndSwallowExceptions(
                () => backend.HandleLogMessage(logString, stackTrace, type));
        }
    }

    public void FlushAsync()
    {
        foreach (AnalyticsBackend backend in backends)
        {
            Exceptions.LogAndSwallowExceptions(backend.FlushAsync);
        }
    }

    readonly AnalyticsBackend[] backends;

    class CompositeTimedEvent : TimedAnalyticsEvent
    {
        public CompositeTimedEvent(TimedAnalyticsEvent[] events)
        {
            this.events = events;
        }

        public void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
        {
            foreach (TimedAnalyticsEvent e in events)
            {
                if (e != null)
                {
                    Exceptions.LogAndSwallowExceptions(() => e.End(additionalParams));
                }
            }
        }

        TimedAnalyticsEvent[] events;
    }
}
