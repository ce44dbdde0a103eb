/*
 * Declares what an analytics destination must take: plain and timed events keyed by
 * AnalyticsParameter, Unity log messages, and a flush.
 */
using System.Collections.Generic;

// A destination for analytics events.
internal interface AnalyticsBackend
{
    void LogEvent(string eventName, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams);

    TimedAnalyticsEvent StartTimedEvent(string eventName, Dictionary<AnalyticsParameter, AnalyticsValue> eventParams);

    void HandleLogMessage(string logString, string stackTrace, UnityEngine.LogType type);

    void FlushAsync();
}
