using System.Collections.Generic;

// An analytics event that has started and ends with End.
internal interface TimedAnalyticsEvent
{
    void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams);
}
