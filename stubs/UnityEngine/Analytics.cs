// Stand-in for Unity's analytics service (UnityEngine.Analytics): a plain service that records
// the events it is given and sends nothing.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, AnalyticsDisabled }

    public static class Analytics
    {
        // Driver hook (not Unity's): the events recorded, oldest first, with their data.
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> events = new List<KeyValuePair<string, Dictionary<string, object>>>();

        // Driver hook (not Unity's): the user id set.
        public static string userId { get; private set; }

        public static AnalyticsResult SetUserId(string userId)
        {
            Analytics.userId = userId;
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            events.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, new Dictionary<string, object>(eventData)));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult FlushEvents() { return AnalyticsResult.Ok; }
    }
}
