/*
 * Forwards Unity log messages to a server in batches. Activate subscribes once to
 * logMessageReceived, and each message is appended to nextBatch. If no transmission is in flight,
 * a POST with everything queued starts at once. When a post finishes, successfully or not, a
 * further one starts if entries have piled up meanwhile. While a request is being started or a
 * failure is logged, disabledCounter makes the handler ignore logs, so the sender's own messages
 * are not captured and sent.
 */
using System.Collections.Generic;
using Ralbevel;
using System;


public class DebugLogSender
{
    private static DebugLogSender instance = null;

    private HttpClient httpClient;
    /// <summary>
    /// This is a counter rather than a flag, so nested WithSendingDisabled calls restore the right
    /// state.
    /// </summary>
    private int disabledCounter = 0;
    /// <summary>
    /// It starts as an already completed task, so the first logged message starts a send.
    /// </summary>
    private CoroutineTask currentTransmission = CoroutineTask.Successful();
    private List<Entry> nextBatch = new List<Entry>();

    private DebugLogSender()
    {
        httpClient = new HttpClient(new HttpClient.Options() {
            logRequests = false,
        });
    }

    public static void Activate()
    {
        if(instance == null)
        {
            UnityEngine.Debug.Log("DebugLogSender activating");
            instance = new DebugLogSender();
            UnityEngine.Application.logMessageReceived +=
                new UnityEngine.Application.LogCallback(instance.OnNewLogMessage);
        }
        else
        {
            UnityEngine.Debug.LogWarning("DebugLogSender activated twice");
        }
    }

    private void WithSendingDisabled(Action action)
    {
        disabledCounter++;
        try
        {
            action();
        }
        finally
        {
            // Decremented in finally, so a throwing action cannot leave capture off.
            disabledCounter--;
        }
    }

    private void OnNewLogMessage(string logString, string stackTrace, UnityEngine.LogType type)
    {
        if(disabledCounter > 0)
        {
            return;
        }

        nextBatch.Add(new Entry {
            time = TimeUtils.GetCurrentUnixTimestampSeconds(),
            level = TypeToChar(type).ToString(),
            content = logString,
            backtrace = stackTrace,
        });

        // Otherwise the entry waits in nextBatch until the in-flight send's completion handler
        // picks it up.
        if(currentTransmission.hasCompleted)
        {
            StartTransmission();
        }
    }

    private void StartTransmission()
    {
        Request request = new Request {
            deviceId = Player.id,
            entries = nextBatch.ToArray(),
        };
        // A fresh list takes any entries logged while this request is outstanding.
        nextBatch = new List<Entry>();

        CoroutineTask task = null;
        WithSendingDisabled(() => {
            task = httpClient.PostJsonObject<Request>(Constants.sendDebugLogsURL, request, new Deadline(5)).IgnoreBody();
            currentTransmission = task;
        });
        // The warning is logged with sending disabled, so a failed send does not queue its own
        // error.
        task.WhenFailed(exception => WithSendingDisabled(() => {
            UnityEngine.Debug.LogWarning("Failed to send logs to server: " + exception);
        }));
        task.WhenSucceededOrFailed(() =>
        {
            // Only the handler of the transmission still stored as current chains the next send,
            // and only when entries are waiting.
            if(currentTransmission == task && nextBatch.Count > 0)
            {
                StartTransmission();
            }
        });
    }

    private char TypeToChar(UnityEngine.LogType type)
    {
        switch(type)
        {
        case UnityEngine.LogType.Error: return 'E';
        case UnityEngine.LogType.Assert: return 'A';
        case UnityEngine.LogType.Warning: return 'W';
        case UnityEngine.LogType.Log: return 'D';
        case UnityEngine.LogType.Exception: return 'X';
        }
        // Log types not listed map to 'U'.
        return 'U';
    }

    [Serializable]
    private struct Entry
    {
        /// <summary>
        /// Unix timestamp in seconds from TimeUtils.
        /// </summary>
        public double time;
        public string level;
        public string content;
        public string backtrace;
    }

    [Serializable]
    private struct Request
    {
        public string deviceId;
        public Entry[] entries;
    }
}
