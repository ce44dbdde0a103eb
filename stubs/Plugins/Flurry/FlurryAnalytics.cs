// Stand-in for the Flurry analytics plugin (KHD.FlurryAnalytics and its auto-created singleton),
// an analytics service: it records the events it is given and sends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace KHD
{
    // The one instance of T, made on first use on its own object that survives scene loads.
    public class SingletonCrossSceneAutoCreate<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
                return instance;
            }
        }
    }

    public class FlurryAnalytics : SingletonCrossSceneAutoCreate<FlurryAnalytics>
    {
        // Driver hook (not the plugin's): what was logged, oldest first: the call's name, the
        // event's name and its parameters.
        public static readonly List<(string call, string eventName, Dictionary<string, string> parameters)> logged =
            new List<(string, string, Dictionary<string, string>)>();

        public void SetAppVersion(string appVersion) {}

        public void SetDebugLogEnabled(bool enabled) {}

        public void SetUserId(string userId) {}

        public void StartSession(string iOSApiKey, string androidApiKey, bool sendErrorsToFlurry) {}

        public void LogEvent(string eventName) { logged.Add(("LogEvent", eventName, null)); }

        public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed)
        {
            logged.Add((isTimed ? "LogTimedEventWithParameters" : "LogEventWithParameters", eventName, new Dictionary<string, string>(parameters)));
        }

        public void EndTimedEvent(string eventName, Dictionary<string, string> parameters)
        {
            logged.Add(("EndTimedEvent", eventName, parameters == null ? null : new Dictionary<string, string>(parameters)));
        }
    }
}
