// Stand-in for the Facebook SDK for Unity (Facebook.Unity), a sign-in service: it initializes,
// and nobody is ever logged in; a login attempt answers cancelled, a Graph API call answers an error.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult {}

    public class AccessToken
    {
        // Nobody is logged in, so there is no token.
        public static AccessToken CurrentAccessToken { get { return null; } }

        public string UserId { get; private set; }
    }

    internal class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public AccessToken AccessToken { get { return null; } }

        public override string ToString() { return "{\"error\":\"" + Error + "\",\"cancelled\":" + (Cancelled ? "true" : "false") + "}"; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return false; } }

        /// <summary>
        /// Runs onInitComplete before returning and ignores the other arguments; the SDK finishes
        /// initializing later and calls onInitComplete then.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// Logs nothing here, unlike the SDK, which logs an app activation event.
        /// </summary>
        public static void ActivateApp() {}

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            callback?.Invoke(new Result { Cancelled = true, Error = "Login cancelled", RawResult = "{\"cancelled\":true}" });
        }

        public static void LogOut() {}

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            callback?.Invoke(new Result { Error = "Not logged in", RawResult = "{\"error\":{\"message\":\"Not logged in\"}}" });
        }
    }
}
