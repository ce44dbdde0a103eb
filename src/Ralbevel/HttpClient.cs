/*
 * Wraps UnityWebRequest so that each HTTP call returns a ResponseTask, which runs the request as a
 * coroutine under a deadline. Each verb method optionally logs, builds a request with the needed
 * upload and download handlers, and hands it to Request. Request starts a real-time delay for the
 * deadline and a coroutine that sends the request. The two share a RequestState box, and whichever
 * moves it off Running first decides the outcome: a timed-out request fails with
 * DeadlineExceededException, and a finished one triggers the timeout handler. The coroutine then
 * checks for errors, builds a Response from the headers and body, and disposes the request in
 * every case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ralbevel {
public class HttpClient {
  public class Options : ICloneable {
    public bool logRequests = true;
    public int requestDebugLength = 1000;

    public object Clone() { return MemberwiseClone(); }
  }

  private readonly Options options;

  public HttpClient() : this(new Options()) {}
  public HttpClient(Options options) {
    // The options are cloned so that later edits to the caller's Options object do not change this
    // client. Both fields are value types, so the member-wise copy is complete.
    this.options = (Options) options.Clone();
  }

  /// <summary>
  /// Reads keysAndValues as alternating key and value entries, so the array is expected to hold an
  /// even count. A pair whose value is null is skipped entirely. The first added pair starts with
  /// '?' unless baseUrl already contains one. Example: base "/search" with ("q", "cat", "page", 2,
  /// "x", null) gives "/search?q=cat&amp;page=2", and base "/search?a=1" with ("q", "cat") gives
  /// "/search?a=1&amp;q=cat".
  /// </summary>
  public static string BuildURL(string baseUrl, params object[] keysAndValues) {
    var url = baseUrl;
    bool first = !baseUrl.Contains("?");
    for (int i = 0; i < keysAndValues.Length; i += 2) {
      if (keysAndValues[i+1] == null) {
        continue;
      }
      // Keys and values are turned into strings by concatenating them with an empty string, then
      // escaped.
      var nextKey = WWW.EscapeURL("" + keysAndValues[i]);
      var nextValue = WWW.EscapeURL("" + keysAndValues[i+1]);
      url += (first ? "?" : "&") + nextKey + "=" + nextValue;
      first = false;
    }
    return url;
  }

  // Do an HTTP HEAD request.
  // Gives back an empty response body with properly populated headers.
  public ResponseTask Head(string url, Deadline deadline) {
    if (options.logRequests) {
      Debug.Log("HEAD " + url);
    }
    var req = UnityWebRequest.Head(url);
    return Request(req, deadline);
  }

  // Do an HTTP GET request.
  public ResponseTask Get(string url, Deadline deadline) {
    if (options.logRequests) {
      Debug.Log("GET " + url);
    }
    var req = UnityWebRequest.Get(url);
    return Request(req, deadline);
  }

  // Do an HTTP POST request, with a binary body.
  public ResponseTask PostBinary(string url, byte[] bytes, Deadline deadline, IDictionary<string, string> extraHeaders = null) {
    if (options.logRequests) {
      Debug.Log("POST " + url);
    }
    var req = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
    // Extra headers first
    if (extraHeaders != null) {
      foreach (var kv in extraHeaders) {
        req.SetRequestHeader(kv.Key, kv.Value);
      }
    }
    // Then body
    if (bytes.Length > 0) {
      var handler = new UploadHandlerRaw(bytes) { contentType = "application/octet-stream" };
      req.uploadHandler = handler;
    }
    // Then download handler
    if (req.downloadHandler == null) {
      req.downloadHandler = new DownloadHandlerBuffer();
    }
    return Request(req, deadline);
  }

  // Do an HTTP POST request, with a form-encoded body.
  public ResponseTask PostForm(string url, WWWForm postParams, Deadline deadline) {
    if (options.logRequests) {
      // For forms, the log shows the encoded form data decoded as UTF-8 and cut to
      // requestDebugLength characters.
      Debug.Log("POST " + url + "\nwith " + Truncate(System.Text.Encoding.UTF8.GetString(postParams.data), options.requestDebugLength));
    }
    var req = UnityWebRequest.Post(url, postParams);
    return Request(req, deadline);
  }

  // Do an HTTP POST request, with a JSON body.
  public ResponseTask PostJsonObject<T>(string url, T jsonObject, Deadline deadline) {
    return PostJsonString(url, JsonUtility.ToJson(jsonObject), deadline);
  }
  public ResponseTask PostJsonString(string url, string json, Deadline deadline) {
    if (options.logRequests) {
      Debug.Log("POST " + url + "\nwith " + Truncate(json, options.requestDebugLength));
    }

    var req = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
    // The JSON text is sent as its UTF-8 bytes.
    var handler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(json)) { contentType = "application/json" };
    req.uploadHandler = handler;

    // Needed to prevent this error for some reason:
    // ArgumentNullException: Value cannot be null.
    // Parameter name: handler
    // UnityEngine.Networking.UnityWebRequest.DisposeDownloadHandler ()
    if (req.downloadHandler == null) {
      req.downloadHandler = new DownloadHandlerBuffer();
    }

    return Request(req, deadline);
  }

  /// <summary>
  /// Exposes one running request in several shapes. Every method reads from the same underlying
  /// task, so a failed request surfaces through whichever view is used.
  /// </summary>
  public class ResponseTask {
    private readonly CoroutineTask<Response> task;

    [VisibleTo(typeof(HttpClient))]
    internal ResponseTask(CoroutineTask<Response> task) {
      this.task = task;
    }

    public CoroutineTask IgnoreBody() { return task.IgnoreValue(); }
    public CoroutineTask<Response> AsResponse() { return task; }
    public CoroutineTask<byte[]> AsBytes() { return task.Transform(r => r.body); }
    public CoroutineTask<String> AsString() { return task.Transform(r => r.AsString()); }
    public CoroutineTask<T> AsJson<T>() { return task.Transform(r => r.AsJson<T>()); }
  }

  /// <summary>
  /// The coroutine fills headers from the finished request. It substitutes an empty array when
  /// there is no downloaded data, so body is never null.
  /// </summary>
  public struct Response {
    public Dictionary<String, String> headers;
    public byte[] body;

    public String AsString() {
      return System.Text.Encoding.UTF8.GetString(body);
    }

    /// <summary>
    /// Decodes the body as UTF-8 and parses it with Unity's JsonUtility.
    /// </summary>
    public T AsJson<T>() {
      return JsonUtility.FromJson<T>(AsString());
    }
  }

  private enum RequestState {
    Running,
    Canceled,
    Finished,
  }

  /// <summary>
  /// Arms the deadline. When the delay for deadline.timeLeft completes and the request is still
  /// Running, the callback marks the box Canceled and aborts the request, so the coroutine's Send
  /// finishes early. The action handed back through triggerTimeoutHandler is passed to the
  /// coroutine, which invokes it right after marking the request Finished.
  /// </summary>
  private ResponseTask Request(UnityWebRequest req, Deadline deadline) {
    // This mutable state is seen by both the timeout callback and the coroutine. Each checks for
    // Running before acting, so only the first of the two changes it.
    var requestState = new MutableBox<RequestState>(RequestState.Running);

    Action triggerTimeoutHandler;
    CoroutineTask.InterruptableRealTimeDelay(deadline.timeLeft, out triggerTimeoutHandler)
      .WhenSucceeded(() => {
        if (requestState.value == RequestState.Running) {
          requestState.value = RequestState.Canceled;
          req.Abort();
        }
      });

    return new ResponseTask(CoroutineTask.Start<Response>(callback => SendRequestAndGetBytesCoroutine(req, requestState, triggerTimeoutHandler, callback)));
  }

  private System.Collections.IEnumerator SendRequestAndGetBytesCoroutine(UnityWebRequest req, MutableBox<RequestState> requestState, Action triggerTimeoutHandler, Action<Response> onSuccess) {
    req.chunkedTransfer = false;
    yield return req.Send();
    // The try starts after Send so that Dispose in the finally runs on every outcome below,
    // including each thrown failure and the success callback.
    try {
      if (requestState.value == RequestState.Running) {
        requestState.value = RequestState.Finished;
        triggerTimeoutHandler();
      }
      // The state can only be Canceled here if the timeout acted first, because a request still
      // Running was just marked Finished above.
      if (requestState.value == RequestState.Canceled) {
        throw new DeadlineExceededException("Failed to " + req.method + " " + req.url + ": deadline exceeded");
      }

      if (!String.IsNullOrEmpty(req.error)) {
        throw new Exception("Failed to " + req.method + " " + req.url + ": " + req.responseCode + " (" + req.error + ")");
      }

      // Any status of 300 or higher is treated as a failure, so a redirect response that reaches
      // this point is an error too.
      if (req.responseCode >= 300) {
        throw new Exception("Failed to " + req.method + " " + req.url + ": HTTP status " + req.responseCode);
      }

      if (!req.isDone) {
        throw new Exception("Failed to " + req.method + " " + req.url + ": download did not finish");
      }

      // When the request has no download handler there is no data, so the body falls back to an
      // empty array.
      byte[] bytes = req.downloadHandler?.data;
      onSuccess(new Response {
        headers = req.GetResponseHeaders(),
        body = bytes ?? new byte[0],
      });
    } finally {
      req.Dispose();
    }
  }

  /// <summary>
  /// Keeps the result within maxLength by replacing the tail with three dots: with maxLength 10, a
  /// 12-character string becomes its first 7 characters plus "...". When s is longer than
  /// maxLength, maxLength must be at least 3, or Substring gets a negative length.
  /// </summary>
  private static string Truncate(string s, int maxLength) {
    if (s.Length > maxLength) {
      return s.Substring(0, maxLength - 3) + "...";
    } else {
      return s;
    }
  }
}

}
