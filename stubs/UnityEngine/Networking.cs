// Stand-in for Unity's web requests: UnityWebRequest, its handlers, WWWForm and WWW, over
// System.Net.Http. A request runs on a worker thread; the game polls isDone from the loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Runs web requests over HttpClient: a request builds its message from method, URL, upload
    /// bytes and headers, then a worker task fills in status, response headers, body and error
    /// before setting the volatile done flag that isDone and the async operation poll; WWWForm
    /// gives URL-encoded bytes, and WWW starts a GET when built.
    /// </summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value)))); }
        }
    }

    // A GET request that a coroutine can wait on. Pictures are not decoded: the texture stays blank.
    public class WWW : CustomYieldInstruction
    {
        private readonly Networking.UnityWebRequest request;

        public WWW(string url)
        {
            request = Networking.UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public override bool keepWaiting { get { return !request.isDone; } }

        public void LoadImageIntoTexture(Texture2D texture) {}

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public string contentType { get; set; }
        public byte[] data { get { return payload; } }
        public void Dispose() {}
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] received;
        public byte[] data { get { return received; } }
        public string text { get { return received == null ? null : Encoding.UTF8.GetString(received); } }
        public void Dispose() {}
    }

    public class DownloadHandlerBuffer : DownloadHandler {}

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;
        public override bool isDone { get { return request.isDone; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";

        private static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private Dictionary<string, string> responseHeaders;
        private volatile bool done;

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>
        /// Stored but never read, so it changes nothing in this stub.
        /// </summary>
        public bool chunkedTransfer { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return done; } }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Head(string url) { return new UnityWebRequest(url, kHttpVerbHEAD); }

        public static UnityWebRequest Post(string url, WWWForm form)
        {
            return new UnityWebRequest(url, kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(form.data) { contentType = "application/x-www-form-urlencoded" },
                downloadHandler = new DownloadHandlerBuffer(),
            };
        }

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }

        public Dictionary<string, string> GetResponseHeaders() { return responseHeaders; }

        public AsyncOperation Send() { return SendWebRequest(); }

        /// <summary>
        /// Unlike Unity, which throws when a request is sent twice, each call here builds a new
        /// message and starts another request.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var message = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(method), url);
            if (uploadHandler?.data != null)
            {
                message.Content = new System.Net.Http.ByteArrayContent(uploadHandler.data);
                if (uploadHandler.contentType != null)
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var header in requestHeaders)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await http.SendAsync(message, cancel.Token))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync();
                        responseCode = (long)response.StatusCode;
                        responseHeaders = response.Headers.Concat(response.Content.Headers)
                            .ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
                        if (downloadHandler != null) downloadHandler.received = body;
                        if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
                catch (OperationCanceledException)
                {
                    error = "Request aborted";
                }
                catch (Exception e)
                {
                    error = e.InnerException?.Message ?? e.Message;
                }
                done = true;
            });
            return new UnityWebRequestAsyncOperation { request = this };
        }

        public void Abort() { cancel.Cancel(); }

        public void Dispose() { cancel.Dispose(); }
    }
}
