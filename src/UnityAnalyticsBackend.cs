/*
 * Translates the game's events into Unity Analytics custom events. Parameters become a
 * string-keyed dictionary of unbucketed strings, and ConvertAndLogEvent then picks a handler by
 * event name. Level, purchase and multiplayer events are renamed, trimmed and split into
 * differently named events; mp_state_change is dropped; anything else is sent unchanged. Timed
 * events are sent once at start and again at End, when the end parameters are merged into the
 * stored start parameters. Handlers change the dictionary they are given in place.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

internal class UnityAnalyticsBackend : AnalyticsBackend
{
    public UnityAnalyticsBackend(string userId)
    {
        UnityEngine.Analytics.Analytics.SetUserId(userId);
    }

    public void FlushAsync()
    {
        UnityEngine.Analytics.Analytics.FlushEvents();
    }

    public void HandleLogMessage(string logString, string stackTrace, UnityEngine.LogType type)
    {
        if (type == UnityEngine.LogType.Error || type == UnityEngine.LogType.Assert
            || type == UnityEngine.LogType.Exception)
        {
            // Sends app_error with an empty payload, leaving out the message and the trace.
            SendToUnityAnalytics("app_error", new Dictionary<string, object>());
        }
    }

    public void LogEvent(
        string eventName,
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        ConvertAndLogEvent(eventName, ToUnityParamDict(eventParams), EventType.Standalone);
    }

    void ConvertAndLogEvent(
        string eventName,
        Dictionary<string, object> data,
        EventType eventType)
    {
        // A level or mp_game event logged through LogEvent has the Standalone type, takes the
        // non-End branch and is reported as a start.
        if (eventName == "level")
        {
            ConvertAndLogLevelEvent(data, eventType);
        } else if (eventName == "iap_bought")
        {
            ConvertAndLogIAPEvent(data);
        } else if (eventName == "mp_state_change")
        {
            // Ignore this event
        } else if (eventName == "mp_game")
        {
            ConvertAndLogMultiplayerGameEvent(data, eventType);
        } else
        {
            SendToUnityAnalytics(eventName, data);
        }
    }

    void SendToUnityAnalytics(string eventName, Dictionary<string, object> data)
    {
        AnalyticsResult result = UnityEngine.Analytics.Analytics.CustomEvent(eventName, data);
        // AnalyticsDisabled counts as success, so a disabled service produces no error log.
        switch (result)
        {
        case AnalyticsResult.Ok:
        case AnalyticsResult.AnalyticsDisabled:
            break;
        default:
            UnityEngine.Debug.LogError("Failed to send analytics event " + eventName + ": " + result);
            break;
        }
    }
    
    public TimedAnalyticsEvent StartTimedEvent(
        string eventName,
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        ConvertAndLogEvent(
            eventName, ToUnityParamDict(eventParams), EventType.Start);
        // A second conversion gives the event its own dictionary, because ConvertAndLogEvent has
        // just renamed and removed keys in the first one.
        return new ActiveEvent(this, eventName, ToUnityParamDict(eventParams));
    }

    void ConvertAndLogLevelEvent(
        Dictionary<string, object> data,
        EventType eventType)
    {
        object levelNumberObj;
        int levelNumber;
        // Values are strings from ToUnbucketedString, so the level number is parsed back from
        // text. If it is missing or not an integer, the error is logged and nothing is sent.
        if (!data.TryGetValue(Analytics.paramLevelNumber.name, out levelNumberObj) ||
            !int.TryParse((string)levelNumberObj, out levelNumber))
        {
            UnityEngine.Debug.LogError("Level event didn't have a level number");
            return;
        }
        bool isTutorial;
        // Positive numbers are regular levels, reported under level_index. Zero and below are
        // tutorials, reported as tutorial_id, which is the number minus Level.firstLevelIndex.
        if (levelNumber > 0)
        {
            isTutorial = false;
            RenameParam(data, Analytics.paramLevelNumber.name, "level_index");
        } else
        {
            isTutorial = true;
            int tutorialId = levelNumber - Level.firstLevelIndex;
            data.Remove(Analytics.paramLevelNumber.name);
            data["tutorial_id"] = tutorialId.ToString();
        }
        if (eventType == EventType.End)
        {
            // For regular levels, gem usage goes out as a separate level_gems_used event. It is
            // built before RemoveGemCountParams deletes those keys, and a missing used count is
            // sent as "0".
            if (!isTutorial)
            {
                Dictionary<string, object> extraAmplitudeParams = GetUsedGemsEventParams(data);
                extraAmplitudeParams.Add("level_index", GetOrDefault(data, "level_index", ""));
                SendToUnityAnalytics("level_gems_used", extraAmplitudeParams);
            }
            RemoveGemCountParams(data);
            // The reason picks the event name. level_won gives level_complete or
            // tutorial_complete, level_lost gives level_fail or tutorial_fail, and level_quit or
            // level_quit_app give level_quit or tutorial_skip. Any other reason, including a
            // missing one read as "unknown", is sent as level_end_ plus the reason, such as
            // level_end_unknown.
            string endReason = GetOrDefault(data, Analytics.paramEndReason.name, "unknown");
            data.Remove(Analytics.paramEndReason.name);
            if (endReason == "level_won")
            {
                SendToUnityAnalytics(isTutorial ? "tutorial_complete" : "level_complete", data);
            } else if (endReason == "level_lost")
            {
                SendToUnityAnalytics(isTutorial ? "tutorial_fail" : "level_fail", data);
            } else if (endReason == "level_quit" || endReason == "level_quit_app")
            {
                SendToUnityAnalytics(isTutorial ? "tutorial_skip" : "level_quit", data);
            } else
            {
                UnityEngine.Debug.LogWarning("Unknown level end reason: " + endReason);
                SendToUnityAnalytics("level_end_" + endReason, data);
            }
        } else
        {
            SendToUnityAnalytics(isTutorial ? "tutorial_start" : "level_start", data);
        }
    }

    void ConvertAndLogIAPEvent(Dictionary<string, object> data)
    {
        // The purchase is reshaped to price and item_id plus a constant transaction_context, with
        // the receipt and transaction id removed.
        data["transaction_context"] = "default";
        RenameParam(data, Analytics.paramIAPPrice.name, "price");
        RenameParam(data, Analytics.paramIAPName.name, "item_id");
        data.Remove(Analytics.paramIAPReceipt.name);
        data.Remove(Analytics.paramIAPTransactionId.name);
        SendToUnityAnalytics("iap_transaction", data);
    }
    
    void ConvertAndLogMultiplayerGameEvent(
        Dictionary<string, object> data,
        EventType eventType)
    {
        if (eventType == EventType.End) {
            // As with levels, gem usage is read before the counts are removed, and the per-match
            // statistics are stripped before mp_game_end is sent.
            Dictionary<string, object> extraAmplitudeParams = GetUsedGemsEventParams(data);
            SendToUnityAnalytics("mp_gems_used", extraAmplitudeParams);
            RemoveGemCountParams(data);
            data.Remove(Analytics.paramMpOurVictories.name);
            data.Remove(Analytics.paramMpOpponentVictories.name);
            data.Remove(Analytics.paramMpWordsWePlayed.name);
            data.Remove(Analytics.paramMpWordsOpponentPlayed.name);
            data.Remove(Analytics.paramMpLongestWordWePlayed.name);
            data.Remove(Analytics.paramMpLongestWordOpponentPlayed.name);
            data.Remove(Analytics.paramMpMatchType.name);
            SendToUnityAnalytics("mp_game_end", data);
        } else {
            SendToUnityAnalytics("mp_game_start", data);
        }
    }

    static Dictionary<string, object> ToUnityParamDict(
        Dictionary<AnalyticsParameter, AnalyticsValue> originalParams)
    {
        var newParams = new Dictionary<string, object>();
        foreach (var kv in originalParams)
        {
            newParams[kv.Key.name] = kv.Value.ToUnbucketedString();
        }
        return newParams;
    }

    static string GetOrDefault(Dictionary<string, object> data, string key, string defaultValue)
    {
        object val;
        return data.TryGetValue(key, out val) ? (string)val : defaultValue;
    }
    static void RenameParam(Dictionary<string, object> data, string oldName, string newName)
    {
        RenameParam(data, oldName, newName, (string x) => x);
    }

    static void RenameParam(
        Dictionary<string, object> data,
        string oldName,
        string newName,
        System.Func<string, string> transform)
    {
        object val;
        if (data.TryGetValue(oldName, out val))
        {
            data.Remove(oldName);
            // The cast requires a string value, which holds for dictionaries built by
            // ToUnityParamDict and the handlers above.
            data[newName] = transform((string)val);
        }
    }

    static Dictionary<string, object> GetUsedGemsEventParams(Dictionary<string, object> data)
    {
        var extraAmplitudeParams = new Dictionary<string, object>();
        extraAmplitudeParams.Add(
            Analytics.paramUsedJokers.name, GetOrDefault(data, Analytics.paramUsedJokers.name, "0"));
        extraAmplitudeParams.Add(
            Analytics.paramUsedConsonants.name,
            GetOrDefault(data, Analytics.paramUsedConsonants.name, "0"));
        extraAmplitudeParams.Add(
            Analytics.paramUsedVowels.name, GetOrDefault(data, Analytics.paramUsedVowels.name, "0"));
        extraAmplitudeParams.Add(
            Analytics.paramUsedRowbombs.name,
            GetOrDefault(data, Analytics.paramUsedRowbombs.name, "0"));
        extraAmplitudeParams.Add(
            Analytics.paramUsedWordFinders.name, 
            GetOrDefault(data, Analytics.paramUsedWordFinders.name, "0"));
        extraAmplitudeParams.Add(
            Analytics.paramLanguage.name, GetOrDefault(data, Analytics.paramLanguage.name, ""));
        extraAmplitudeParams.Add(
            Analytics.paramPlatform.name, GetOrDefault(data, Analytics.paramPlatform.name, ""));
        extraAmplitudeParams.Add(
            Analytics.paramAppVersion.name, GetOrDefault(data, Analytics.paramAppVersion.name, ""));
        return extraAmplitudeParams;
    }

    static void RemoveGemCountParams(Dictionary<string, object> data)
    {
        data.Remove(Analytics.paramAvailJokers.name);
        data.Remove(Analytics.paramAvailConsonants.name);
        data.Remove(Analytics.paramAvailVowels.name);
        data.Remove(Analytics.paramAvailRowbombs.name);
        data.Remove(Analytics.paramAvailWordFinders.name);
        data.Remove(Analytics.paramUsedJokers.name);
        data.Remove(Analytics.paramUsedConsonants.name);
        data.Remove(Analytics.paramUsedVowels.name);
        data.Remove(Analytics.paramUsedRowbombs.name);
        data.Remove(Analytics.paramUsedWordFinders.name);
    }

    class ActiveEvent : TimedAnalyticsEvent
    {
        public ActiveEvent(
            UnityAnalyticsBackend backend,
            string name,
            Dictionary<string, object> initialData)
        {
            this.backend = backend;
            this.name = name;
            this.data = initialData;
            this.ended = false;
        }

        public string name { get; private set; }

        public void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
        {
            // The first End merges its parameters over the stored start ones, with a same-named
            // key taking the new value, and sends the result as an End event. Any later call only
            // warns.
            if (!ended)
            {
                ended = true;
                foreach (var kv in ToUnityParamDict(additionalParams))
                {
                    data[kv.Key] = kv.Value;
                }
                backend.ConvertAndLogEvent(name, data, EventType.End);
            } else
            {
                UnityEngine.Debug.LogWarning("Timed analytics event ended twice: " + name);
            }
        }

        UnityAnalyticsBackend backend;
        Dictionary<string, object> data;
        bool ended;
    }

    enum EventType
    {
        Standalone,
        Start,
        End
    }
}
