/*
 * Sends events to Flurry through the KHD.FlurryAnalytics singleton, which the constructor
 * configures and starts a session on. Parameters go out as bucketed strings, minus
 * high-cardinality ones and the platform and app-version parameters. Timed events are tracked by
 * name in activeTimedEvents, so only one per name is open at a time. Ending one removes its entry
 * and ends the Flurry event with the extra parameters.
 */
using System.Collections.Generic;

using Facebook.MiniJSON;

internal class FlurryAnalyticsBackend : AnalyticsBackend
{
    private static readonly string iosApiKey = "YOUR_FLURRY_IOS_API_KEY";
    private static readonly string androidApiKey = "YOUR_FLURRY_ANDROID_API_KEY";

    public FlurryAnalyticsBackend(string userId)
    {
        activeTimedEvents = new Dictionary<string, ActiveEvent>();

        // With this false, Flurry debug logging stays off.
        bool isDev = false;
        KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.SetAppVersion(Constants.gameVersion);
        KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.SetDebugLogEnabled(isDev);
        KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.SetUserId(userId);
        KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.StartSession(iosApiKey, androidApiKey, true);
    }

    public void LogEvent(
        string eventName,
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.LogEventWithParameters(
            eventName, ToFlurryParams(eventParams), false);
    }

    public TimedAnalyticsEvent StartTimedEvent(
        string eventName,
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        // Starting a name that is already open first ends the old event with no extra parameters;
        // the new event then replaces it in the dictionary.
        if (activeTimedEvents.ContainsKey(eventName))
        {
            UnityEngine.Debug.LogWarning(
                "Flurry timed event already active, ending old event: " + eventName);
            EndTimedEvent(eventName, new Dictionary<AnalyticsParameter, AnalyticsValue>());
        }
        // The true argument here, where LogEvent passes false, starts the event as timed;
        // EndTimedEvent later closes it by name.
        KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.LogEventWithParameters(
            eventName, ToFlurryParams(eventParams), true);
        var evt = new ActiveEvent(this, eventName);
        activeTimedEvents[eventName] = evt;
        return evt;
    }

    public void HandleLogMessage(string logString, string stackTrace, UnityEngine.LogType type)
    {
        if (type == UnityEngine.LogType.Error || type == UnityEngine.LogType.Assert
            || type == UnityEngine.LogType.Exception)
        {
            // Only the fact that an error occurred is sent, with no message or stack trace.
            KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.LogEvent("app_error");
        }
    }

    void EndTimedEvent(string eventName, Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
    {
        activeTimedEvents.Remove(eventName);
        KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.EndTimedEvent(
            eventName, ToFlurryParams(additionalParams));
    }

    static Dictionary<string, string> ToFlurryParams(
        Dictionary<AnalyticsParameter, AnalyticsValue> originalParams)
    {
        return AnalyticsUtils.SelectParamsAsBucketed(
            originalParams,
            (AnalyticsParameter param, AnalyticsValue _) =>
                !param.highCardinality &&
                !(param == Analytics.paramPlatform) &&
                !(param == Analytics.paramAppVersion));
    }

    public void FlushAsync()
    {
    }

    Dictionary<string, ActiveEvent> activeTimedEvents;

    class ActiveEvent : TimedAnalyticsEvent
    {
        public ActiveEvent(FlurryAnalyticsBackend backend, string name)
        {
            this.backend = backend;
            this.name = name;
            this.ended = false;
        }

        public string name { get; private set; }

        public void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
        {
            if (!ended)
            {
                ended = true;
                backend.EndTimedEvent(name, additionalParams);
            } else
            {
                UnityEngine.Debug.LogWarning("Timed analytics event ended twice: " + name);
            }
        }

        FlurryAnalyticsBackend backend;
        bool ended;
    }
}
