/*
 * Queues events as JSON strings in a disk-backed queue and uploads them in batches. Every event
 * gets the next sequential id, and a timed event is written as a "_start" record and later an
 * "_end" record sharing that id. Each record also carries the player id, session id and a Unix
 * timestamp under short keys. FlushAsync posts the whole queue as one request, then dequeues
 * exactly as many records as it sent. Error, assert and exception log messages become "error"
 * events, one per distinct stack trace.
 */
using System;
using System.Collections.Generic;

using Facebook.MiniJSON;
using UnityEngine;
using Ralbevel;

internal class EventdbAnalyticsBackend: AnalyticsBackend
{
    public EventdbAnalyticsBackend(string playerId, string queueDirectory)
    {
        this.playerId = playerId;
        this.sessionId = Guid.NewGuid();
        this.eventsUrl = Constants.eventdbBaseURL;
        this.httpClient = new Ralbevel.HttpClient();
        this.stackTracesAlreadyReported = new HashSet<string>();
        this.unsentEvents = new DiskCachedQueue<string>(queueDirectory, maxStorageBytes,
            System.Text.Encoding.UTF8.GetBytes, System.Text.Encoding.UTF8.GetString);
        this.sendingTask = Ralbevel.CoroutineTask.Successful();
        // Uploads what is queued every so often, besides the flushes the game asks for.
        this.sender = new GentlePoller(StartSendingUnsentEvents, 60, 600);
        this.sender.WaitAndStart();
    }

    public void LogEvent(
        string eventName,
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        var eventId = nextEventId++;
        EnqueueEvent(eventName, eventId, eventParams);
    }

    public TimedAnalyticsEvent StartTimedEvent(
        string eventName,
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        var eventId = nextEventId++;
        EnqueueEvent(eventName + "_start", eventId, eventParams);
        return new ActiveEvent(this, eventName, eventId);
    }

    public void HandleLogMessage(string logString, string stackTrace, UnityEngine.LogType type)
    {
        if (type == UnityEngine.LogType.Error || type == UnityEngine.LogType.Assert
            || type == UnityEngine.LogType.Exception)
        {
            // HashSet.Add returns false for a stack trace already seen. Each trace is therefore
            // reported once per backend instance, even if a later message with that trace has
            // different text.
            if (stackTracesAlreadyReported.Add(stackTrace))
            {
                var payload = new Dictionary<AnalyticsParameter, AnalyticsValue>();
                payload.Add("type", type.ToString());
                payload.Add("msg", logString);
                payload.Add("backtrace", stackTrace);
                LogEvent("error", payload);
            }
        }
    }

    void EnqueueEvent(
        string eventName,
        int eventId,
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        var dict = AnalyticsUtils.SelectParamsAsUnbucketed(
            eventParams, (AnalyticsParameter _, AnalyticsValue __) => true);
        dict.Add(CommonParamNames.eventName, eventName);
        dict.Add(CommonParamNames.eventId, eventId.ToString());
        dict.Add(CommonParamNames.deviceId, this.playerId.ToString());
        dict.Add(CommonParamNames.sessionId, this.sessionId.ToString());
        dict.Add(CommonParamNames.timestamp, TimeUtils.GetCurrentUnixTimestampSeconds().ToString());
        String jsonString = Json.Serialize(dict);
        // A record that serializes to an empty string is dropped rather than queued.
        if (jsonString != String.Empty)
        {
            unsentEvents.TryEnqueue(jsonString);
        } else
        {
            UnityEngine.Debug.LogError(
                "Record of type " + eventName + " serialized to empty string. Discarding.");
        }
    }

    public void FlushAsync()
    {
        StartSendingUnsentEvents();
    }

    Ralbevel.CoroutineTask StartSendingUnsentEvents()
    {
        // Only one upload runs at a time; a call made during an upload returns a failed task and
        // leaves the queue untouched.
        if (!sendingTask.hasCompleted)
        {
            return Ralbevel.CoroutineTask.FromException(new Exception("Already sending"));
        }
        if (unsentEvents.Count > 0)
        {
            string[] eventsToSend;
            try
            {
                // If reading the stored queue fails, the whole queue is cleared and its records
                // are lost.
                eventsToSend = unsentEvents.ToArray();
            } catch (Exception e)
            {
                var errMsg = "Failed to read unsent events, so clearing queue: " + e;
                UnityEngine.Debug.LogError(errMsg);
                unsentEvents.Clear();
                return Ralbevel.CoroutineTask.FromException(new Exception(errMsg));
            }
            // Empty strings would leave bare commas in the joined array, as in a,,b, which is not
            // valid JSON.
            WorkAroundEmptyEvents(eventsToSend);
            var jsonString = "{\"events\":[" + String.Join(",", eventsToSend) + "]}";
            // Captured so the chained step removes only the records in this batch. Records
            // enqueued during the upload stay queued for the next flush.
            var numEventsToSend = eventsToSend.Length;
            this.sendingTask = httpClient.PostJsonString(eventsUrl, jsonString, new Deadline(15))
                .IgnoreBody()
                .LogAndRethrowException("sending analytics records")
                .AndThen(() =>
                {
                    for (var i = 0; i < numEventsToSend; ++i)
                    {
                        unsentEvents.TryDequeue();
                    }
                });
            return this.sendingTask;
        }
        return Ralbevel.CoroutineTask.Successful();
    }

    void WorkAroundEmptyEvents(string[] events)
    {
        for (var i = 0; i < events.Length; i++)
        {
            if (events[i] == String.Empty)
            {
                UnityEngine.Debug.LogError("Dequeued an empty event from storage.");
                events[i] = "\"\"";
            }
        }
    }

    /// <summary>
    /// These keys are added to every record next to the event's own parameters.
    /// </summary>
    static class CommonParamNames
    {
        public static readonly string eventName = "ev";
        public static readonly string eventId = "eid";
        public static readonly string deviceId = "dev";
        public static readonly string sessionId = "sess";
        public static readonly string timestamp = "t";
    }

    class ActiveEvent : TimedAnalyticsEvent
    {
        public ActiveEvent(
            EventdbAnalyticsBackend backend,
            string name,
            int eventId)
        {
            this.backend = backend;
            this.name = name;
            this.eventId = eventId;
            this.ended = false;
        }

        public void End(Dictionary<AnalyticsParameter, AnalyticsValue> additionalParams)
        {
            // A second End only warns, so no duplicate _end record is queued.
            if (!ended)
            {
                ended = true;
                backend.EnqueueEvent(name + "_end", eventId, additionalParams);
            } else
            {
                UnityEngine.Debug.LogWarning("Timed analytics event ended twice: " + name);
            }
        }

        readonly EventdbAnalyticsBackend backend;
        readonly string name;
        readonly int eventId;
        bool ended;
    }

    const long maxStorageBytes = 4 * 1024 * 1024; // 4 mb
    readonly string playerId;
    readonly Guid sessionId;
    readonly string eventsUrl;
    Ralbevel.HttpClient httpClient = null;
    HashSet<string> stackTracesAlreadyReported = null;
    int nextEventId = 0;
    DiskCachedQueue<string> unsentEvents = null;
    GentlePoller sender = null;
    Ralbevel.CoroutineTask sendingTask;
}
