/*
 * Writes analytics activity to the Unity console, each line prefixed with logPrefix. Parameters
 * appear as a JSON object of their bucketed string forms. A timed event's end line repeats the
 * name but shows only the parameters passed to End.
 */
using System.Collections.Generic;

using Facebook.MiniJSON;

internal class DebugLogAnalyticsBackend: AnalyticsBackend
{
    public DebugLogAnalyticsBackend(string logPrefix)
    {
        this.logPrefix = logPrefix;
    }

    public void LogEvent(
        string eventName,
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        UnityEngine.Debug.Log(
            logPrefix + "Analytics event: " + eventName + " " + ParamsToString(eventParams));
    }

    public TimedAnalyticsEvent StartTimedEvent(
        string eventName,
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        UnityEngine.Debug.Log(
            logPrefix + "Analytics event start: " + eventName + " " + ParamsToString(eventParams));
        // The returned event keeps only the name and prefix, so the start parameters are not
        // repeated on the end line.
        return new ActiveEvent(eventName, logPrefix);
    }

    public void HandleLogMessage(string logString, string stackTrace, UnityEngine.LogType type)
    {
    }

    public void FlushAsync()
    {
        UnityEngine.Debug.Log(this.logPrefix + "Analytics event flush");
    }

    static string ParamsToString(Dictionary<AnalyticsParameter, AnalyticsValue> paramDict)
    {
        // The always-true filter keeps every parameter, including the ones the Flurry backend
        // drops.
        Dictionary<string, string> bucketedParams = AnalyticsUtils.SelectParamsAsBucketed(
            paramDict, (AnalyticsParameter _, AnalyticsValue __) => true);
        return Json.Serialize(bucketedParams);
    }

    class ActiveEvent : TimedAnalyticsEvent
    {
        public ActiveEvent(string name, string logPrefix)
        {
            this.name = name;
            this.logPrefix = logPrefix;
        }

        public void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
        {
            UnityEngine.Debug.Log(
                logPrefix + "Analytics event end: " + name + " " + ParamsToString(additionalParams));
        }

        readonly string name;
        readonly string logPrefix;
    }

    readonly string logPrefix;
}
