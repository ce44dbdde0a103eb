/*
 * Central settings for the client: the active backend environment, the base addresses derived from
 * it, every backend endpoint URL, level format and scene-size values. The backend property fixes
 * the environment, and each URL property recomputes its address from it on every read through the
 * private lookup switches. Endpoint URLs all take the shape backend base plus path plus a ver
 * query holding the app version.
 */
using UnityEngine;
using System;

public static class Constants
{
	/// <summary>
	/// Environments the lookup methods can map to addresses; Unreachable maps every service to
	/// unreachableURL.
	/// </summary>
	public enum Backend {
		Local,
		Dev,
		Loadtest,
		Prod,
		Unreachable
	}

	public static class PrefKeys
	{
		public const String devBackend = "dev-backend-server";
		public const String devUnlockAllLevels = "dev-unlock-all-levels";
		public const String devInfiniteLives = "dev-infinite-lives";
		public const String devRandomNameOnStartup = "dev-random-name-on-startup";
		public const String devFakeFacebookFriends = "dev-fake-facebook-friends";
		public const String devSendDebugLogs = "dev-send-debug-logs";
		public const String devSetDailyTaskExpiration = "dev-set-daily-task-expiration";
	}

	/// <summary>
	/// A loopback address with a fixed port, returned by each lookup for the Unreachable
	/// environment.
	/// </summary>
	public const String unreachableURL = "http://127.0.123.123:56789/";
	/// <summary>
	/// Base URLs end in a slash so endpoint names can be appended directly. An enum value outside
	/// the declared members, such as one cast from an integer, reaches the default branch and
	/// throws ArgumentException.
	/// </summary>
	public static String GetBackendBaseUrl (Constants.Backend backend) {
		switch (backend) {
		case Constants.Backend.Local:
			return "http://localhost:8080/";
		case Constants.Backend.Dev:
			return "https://backend-dev.example/";
		case Constants.Backend.Loadtest:
			return "https://backend-loadtest.example/";
		case Constants.Backend.Prod:
			return "https://backend.example/";
		case Constants.Backend.Unreachable:
			return unreachableURL;
		default:
			throw new ArgumentException ("Unknown backend: " + backend);
		}
	}
	
	private static String GetLobbyBaseUrl(Constants.Backend backend) {
		switch (backend) {
		case Constants.Backend.Local:
			return "http://localhost:8080/";
		case Constants.Backend.Dev:
			return "https://lobby.dev.example/";
		case Constants.Backend.Loadtest:
			return "https://lobby-loadtest.dev.example/";
		case Constants.Backend.Prod:
			return "https://lobby.prod.example/";
		case Constants.Backend.Unreachable:
			return unreachableURL;
		default:
			throw new ArgumentException ("Unknown backend: " + backend);
		}
	}

	/// <summary>
	/// Apart from Unreachable, these are bare host names with no scheme or trailing slash, used
	/// together with roomServerPort.
	/// </summary>
	private static string GetRoomServerHost (Constants.Backend backend) {
		switch (backend) {
		case Constants.Backend.Local:
			return "localhost";
		case Constants.Backend.Dev:
			return "rooms.dev.example";
		case Constants.Backend.Loadtest:
			return "rooms-loadtest.dev.example";
		case Constants.Backend.Prod:
			return "rooms.prod.example";
		case Constants.Backend.Unreachable:
			return unreachableURL;
		default:
			throw new ArgumentException ("Unknown backend: " + backend);
		}
	}
	
	/// <summary>
	/// Loadtest shares the dev events endpoint rather than having its own.
	/// </summary>
	private static String GetEventdbAnalyticsBaseUrl(Constants.Backend backend) {
		switch (backend) {
		case Constants.Backend.Local:
			return "http://localhost:3000/";
		case Constants.Backend.Dev:
			return "https://events-dev.example/";
		case Constants.Backend.Loadtest:
			return "https://events-dev.example/";
		case Constants.Backend.Prod:
			return "https://events.example/";
		case Constants.Backend.Unreachable:
			return unreachableURL;
		default:
			throw new ArgumentException ("Unknown backend: " + backend);
		}
	}
	
	/// <summary>
	/// Read once during static initialization and appended as the ver query value of every endpoint
	/// URL below.
	/// </summary>
	public static readonly String gameVersion = Application.version;
	/// <summary>
	/// "release" for Prod, "devel" for the other environments; read once, like gameVersion.
	/// </summary>
	public static readonly String versionPrefix = backend == Backend.Prod ? "release" : "devel";
	public static readonly MultiplayerVersion multiplayerVersion = new MultiplayerVersion(2);
	
	public static readonly bool facebookFeatureEnabled = false;
	
	public static readonly int roomServerPort = 1337;

	/// <summary>
	/// Read from the PlayerPrefs key PrefKeys.devBackend (an enum name such as Local); Prod when unset.
	/// </summary>
	public static Constants.Backend backend { get {return Enum.TryParse(PlayerPrefs.GetString(PrefKeys.devBackend, "Prod"), out Backend b) ? b : Backend.Prod; } }

	/// <summary>
	/// These recompute the address on each access instead of caching it.
	/// </summary>
	public static String backendBaseURL { get {return GetBackendBaseUrl(backend);} }
	public static String lobbyBaseURL { get {return GetLobbyBaseUrl(backend);} }
	public static String roomServerHost { get {return GetRoomServerHost(backend);} }
	public static String eventdbBaseURL { get {return GetEventdbAnalyticsBaseUrl(backend);} }
	
	public static bool unlockAllLevels { get {return false;} }
	public static bool givePermanentInfiniteLivesAtStartup { get {return false;} }

	public static String gameConfigURL { get { return backendBaseURL + "gameconfig?ver=" + gameVersion; } }
	public static String addScoreURL { get { return backendBaseURL + "addscore?ver=" + gameVersion; } }
	public static String createMatchURL { get { return backendBaseURL + "creatematch?ver=" + gameVersion; } }
	public static String reportMatchURL { get { return backendBaseURL + "reportmatch?ver=" + gameVersion; } }
	public static String highscoresURL { get { return backendBaseURL + "highscores?ver=" + gameVersion; } }
	public static String myscoresURL { get { return backendBaseURL + "myscores?ver=" + gameVersion; } }
	public static String friendscoreURL { get { return backendBaseURL + "friendscores?ver=" + gameVersion; } }
	public static String scorerankURL { get { return backendBaseURL + "scorerank?ver=" + gameVersion; } }
	public static String hintsURL { get { return backendBaseURL + "hints?ver=" + gameVersion; } }
	public static String statusURL { get { return backendBaseURL + "status?ver=" + gameVersion; } }
	public static String createplayerURL { get { return backendBaseURL + "createplayer?ver=" + gameVersion; } }
	public static String setnameURL { get { return backendBaseURL + "setname?ver=" + gameVersion; } }
	public static String setFbURL { get { return backendBaseURL + "setfb?ver=" + gameVersion; } }
	public static String notificationURL { get { return backendBaseURL + "notification?ver=" + gameVersion; } }
	public static String updateFriendsURL { get { return backendBaseURL + "updatefriends?ver=" + gameVersion; } }
	public static String playerStatsURL { get { return backendBaseURL + "playerstats?ver=" + gameVersion; } }
	public static String levelStatsURL { get { return backendBaseURL + "levelstats?ver=" + gameVersion; } }
	public static String getBotURL { get { return backendBaseURL + "getbot?ver=" + gameVersion; } }
	public static String botGameURL { get { return backendBaseURL + "botgame?ver=" + gameVersion; } }
	public static String latestLegalDocsURL { get { return backendBaseURL + "latest_legal_docs?ver=" + gameVersion; } }
	public static String approveLegalDocURL { get { return backendBaseURL + "approve_legal_doc?ver=" + gameVersion; } }
	public static String analyticsOptOutURL { get { return backendBaseURL + "analytics_opt_out?ver=" + gameVersion; } }
	public static String flurryObjectionURL { get { return backendBaseURL + "flurry_objection?ver=" + gameVersion; } }
	public static String registerInstallationURL { get { return backendBaseURL + "register_installation?ver=" + gameVersion; } }
	public static String sendDebugLogsURL { get { return backendBaseURL + "send_debug_logs?ver=" + gameVersion; } }
	
	/// <summary>
	/// LevelLoader.ParseLevel rejects any level whose ver value is greater than this.
	/// </summary>
	public const uint levelFormatVersion = 1;
	
	public const float sceneWidth = 1200f;
	public const float sceneHeight = 1920f;
	public const float sceneAspect = 0.625f; // sceneWidth / sceneHeight
	/// <summary>
	/// Computed once, from the screen size at static initialization, and not refreshed if the
	/// screen changes later. For a 1080x1920 screen this is 0.5625, giving sceneToViewport about
	/// 1.111 and viewportToScene 0.9.
	/// </summary>
	public static float viewportAspect = (float)Screen.width / (float)Screen.height;
	public static float sceneToViewport = sceneAspect / viewportAspect;
	public static float viewportToScene = viewportAspect / sceneAspect;
	
	public const String secretKey = "YOUR_SECRET_KEY";
}
