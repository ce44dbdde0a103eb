/*
 * Drives the Facebook SDK login for the multiplayer menu and feeds the resulting friends into
 * Friends. Awake claims the singleton and calls FB.Init. InitDone then either starts a login, but
 * only after FBConnect has set loginWanted, or goes straight to LoggedIn when a session already
 * exists. LoggedIn stores the user id in Player.facebookId, requests the friend list through the
 * Graph API, and swaps the connect controls for the invite controls and player list. Each returned
 * friend is added to Friends and gets a profile picture coroutine, and Friends is then told the
 * list changed.
 */
using Facebook.Unity;
using Facebook.MiniJSON;
using Ralbevel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FBManager : MonoBehaviour
{
	public Button fbConnectButton;
	public TextMesh fbConnectText;
	public MPPlayerListScroller PlayerList;

	public TextMesh fbDialogText;
	public GameObject fbDialog;


	public Button inviteButton;
	public TextMesh inviteText;

	public GameObject playerListRoot;
	public GameObject preLoginInviteButton;

	public MenuText mpHintText;

	/// <summary>
	/// Set on the first EnsureFBInitialized call so FB.Init runs only once per instance; later
	/// calls go straight to InitDone.
	/// </summary>
	private bool fbInitCalled;
	private static FBManager _instance;
	/// <summary>
	/// Graph API path for the current user with up to 100 friends, each carrying installed, name
	/// and id fields; used for the first request and its single retry.
	/// </summary>
	private const string friendListQuery = "/me?fields=id,name,friends.limit(100).fields(installed,name,id)";
	private static List<object> pulledFriendData = null;
	/// <summary>
	/// Limits HandleFriendsListResponse to one retry per DownloadFriendlist call.
	/// </summary>
	private bool triedAgain;
	/// <summary>
	/// Becomes true only when the connect button is pressed; InitDone starts a login only when it
	/// is set, so an app start without a session stays logged out.
	/// </summary>
	private bool loginWanted;

	public static FBManager instance {
		get {
			return _instance;
		}
	}

	private void Awake ()
	{
		// The first instance becomes the singleton; any later one destroys its GameObject and
		// returns before hooking the button or touching the SDK.
		if (_instance == null) {
			_instance = this;
		} else {
			Destroy (gameObject);
			return;
		}

		if (fbConnectButton != null)
			fbConnectButton.clicked += FBConnect;

		Log ("FB status on awake: fb.isinited: " + FB.IsInitialized + ", fb.isloggedin: " + FB.IsLoggedIn);

		EnsureFBInitialized ();
	}

	/// <summary>
	/// The first call starts FB.Init with InitDone as its callback. Every later call runs InitDone
	/// directly, which is how a button press after start-up reaches the login step.
	/// </summary>
	private void EnsureFBInitialized ()
	{
		if (!fbInitCalled) {
			fbInitCalled = true;
			try {
				FB.Init (InitDone, null);
			} catch (NotSupportedException e) {
				// On some android versions, this can be thrown from FB.Init instead of reported via callback:
				// NotSupportedException: Certificate Subject Unmatched.
				Debug.LogWarning ("FB.Init() threw NotSupportedException: " + e);
				// Continue without facebook
			}
		} else {
			InitDone ();
		}
	}

	public bool IsLoggedIn ()
	{
		return FB.IsLoggedIn || loggedInToFakeFacebook;
	}

	private void FBConnect ()
	{
		loginWanted = true;
		Log ("Clicked FBConnect(), fb.isinited: " + FB.IsInitialized + ", fb.isloggedin: " + FB.IsLoggedIn);

		EnsureFBInitialized ();

		// Always clear caches when pressing the connect button because perhaps the user doesn't actually have any
		// cached local highscores data identified with facebook id because the in-game info messages had not been shown
		HighscoreService.instance.ClearCaches ();
	}

	/// <summary>
	/// ShouldUseFakeFacebook returns false, so the code after the early return runs: ActivateApp is
	/// attempted with any exception only logged, then the login state picks between starting a
	/// login, waiting for the button, or calling LoggedIn for an existing session.
	/// </summary>
	private void InitDone ()
	{
		if (ShouldUseFakeFacebook ()) {
			Debug.Log ("Using FAKE facebook data");
			if (!loggedInToFakeFacebook) {
				if (loginWanted) {
					LogInToFakeFacebook ();
				}
			} else {
				FakeFacebookLoginComplete ();
			}
			return;
		}

		try {
			Debug.Log ("Calling FB.ActivateApp");
			FB.ActivateApp ();
		} catch (Exception ex) {
			Debug.LogException (ex);
		}

		if (!FB.IsLoggedIn) {
			// Not logged in
			Log ("Not logged in to Facebook");

			if (loginWanted) {
				// Log in
				Log ("FB.LogIn()");

				var permissions = new List<string> ();
				permissions.Add ("user_friends");
				// Only the user_friends read permission is requested; LoggedIn(ILoginResult)
				// receives the outcome.
				FB.LogInWithReadPermissions (permissions, LoggedIn);
			} else {
				// login not attempted yet
				Log ("didn't login because button wasn't pressed yet");
			}
		} else {
			// Signed in already
			LoggedIn ();
		}
	}

	void OnApplicationPause (bool pauseStatus)
	{
		// Check the pauseStatus to see if we are in the foreground
		// or background
		if (!pauseStatus) {
			//app resume
			if (FB.IsInitialized) {
				// Guarded by FB.IsInitialized because a resume can arrive before initialization
				// has finished or after FB.Init threw.
				FB.ActivateApp ();
			}
		}
	}

	private bool ShouldUseFakeFacebook ()
	{
		return false;
	}

	private bool loggedInToFakeFacebook;

	private void LogInToFakeFacebook ()
	{
		Debug.Log ("Logging in to FAKE facebook");
		// HAX: simulate delay..
		CoroutineTask.RealTimeDelay (1).AndThen (() => {
			loggedInToFakeFacebook = true;
			FakeFacebookLoginComplete ();
		});
	}

	private void FakeFacebookLoginComplete ()
	{
		Debug.Log ("Completed login to FAKE facebook");
		// Fake friend ids come from a comma-separated PlayerPrefs string; a comma is appended only
		// when it is non-empty, so "11" becomes "11,456,789" and an empty value becomes "456,789".
		string friendIdList = PlayerPrefs.GetString (Constants.PrefKeys.devFakeFacebookFriends, string.Empty);
		if (friendIdList != string.Empty) {
			friendIdList += ",";
		}
		// HAX: override own ID..
		Player.facebookId = "123";
		// HAX: add fake friends
		friendIdList += "456,789";
		string[] friendIds = friendIdList.Split (new char[] {
			','
		});
		foreach (string friendId in friendIds) {
			// AddFriendWithId ignores ids already present, so repeated fake logins do not
			// duplicate friends.
			Friends.instance.AddFriendWithId (friendId);
		}
		UpdateUIAfterFBLoginStateChange (true);
		NotifyFriendListUpdated ();
	}

	private void Log (string msg)
	{
		Debug.Log (msg);
	}

	private void LoggedIn ()
	{
		Log ("LoggedIn(): logged in status: " + FB.IsLoggedIn);

		if (FB.IsLoggedIn) {
			// Set before the download so the id is in place by the time HandleFriendsListResponse
			// and Friends run; LogOut resets it to empty.
			Player.facebookId = AccessToken.CurrentAccessToken.UserId;

			Log ("Logged in " + AccessToken.CurrentAccessToken.UserId);
			DownloadFriendlist ();
			UpdateUIAfterFBLoginStateChange (true);
		}
	}

	private void UpdateUIAfterFBLoginStateChange (bool loggedIn)
	{
		// Every referenced field must be assigned or this throws. True hides the connect controls
		// and shows the invite controls and player list, false does the reverse, and the hint text
		// is hidden either way.
		fbConnectButton.gameObject.SetActive (!loggedIn);
		fbConnectText.gameObject.SetActive (!loggedIn);
		inviteButton.gameObject.SetActive (loggedIn);
		inviteText.gameObject.SetActive (loggedIn);
		playerListRoot.SetActive (loggedIn);
		preLoginInviteButton.SetActive (!loggedIn);
		mpHintText.gameObject.SetActive (false);
	}

	/// <summary>
	/// SDK callback for LogInWithReadPermissions. Errors are only logged, and LoggedIn() re-checks
	/// FB.IsLoggedIn, so a cancelled or failed login leaves the UI and friend list untouched.
	/// </summary>
	private void LoggedIn (ILoginResult result)
	{
		Log ("LoggedIn(result): result: " + result.ToString ());
		Log ("error: " + result.Error);
		if (result.Error != null) {
			Log ("error is not null");
		}
		LoggedIn ();
	}

	private void DownloadFriendlist ()
	{
		if (FB.IsLoggedIn) {
			// Reset so each fresh download gets exactly one retry on error.
			triedAgain = false;
			FB.API (friendListQuery, HttpMethod.GET, HandleFriendsListResponse);
		}
	}

	public void LoadPic (string id)
	{
		StartCoroutine (GetProfilePic (id));
	}

	private const string skipPics = "skip_profile_pics";

	/// <summary>
	/// Downloads the large picture only for ids already in Friends, and only while skipPics is
	/// absent or 0.
	/// </summary>
	private IEnumerator GetProfilePic (string id)
	{
		Friends.Friend f = Friends.instance.GetFriendWithFacebookId (id);
		if (f == null) {
			Log ("Couldn't find friend id " + id);
		} else if (!PlayerPrefs.HasKey (skipPics) || PlayerPrefs.GetInt (skipPics) == 0) {
			string graphURL = "https://graph.facebook.com/" + id + "/picture?type=large";
			WWW www = new WWW (graphURL);
			yield return www;
			// skipPics is saved as 1 before the texture decode and back to 0 after it; if the
			// process ends between the two saves, the flag stays 1 and later downloads are
			// skipped.
			PlayerPrefs.SetInt (skipPics, 1);
			PlayerPrefs.Save ();
			// LoadImageIntoTexture replaces the 128x128 contents with the downloaded image at its
			// own size.
			Texture2D picture = new Texture2D (128, 128, TextureFormat.RGB24, false);
			www.LoadImageIntoTexture (picture);
			PlayerPrefs.SetInt (skipPics, 0);
			PlayerPrefs.Save ();
			f.picture = picture;

			// Someone already tried to show the picture before it got loaded so we need to trigger another round of updates
			if (!string.IsNullOrEmpty (f.nickname)) {
				Friends.instance.TriggerUpdate ();
			}
		}
	}

	/// <summary>
	/// Clears the fake login state, the Friends list and Player.facebookId even when no SDK session
	/// exists, then notifies Friends and restores the logged-out UI.
	/// </summary>
	public void LogOut ()
	{
		Log ("Logging out from FB");
		if (FB.IsInitialized && FB.IsLoggedIn) {
			FB.LogOut ();
		}

		loggedInToFakeFacebook = false;
		Friends.instance.Clear ();
		Player.facebookId = string.Empty;
		NotifyFriendListUpdated ();
		UpdateUIAfterFBLoginStateChange (false);
	}

	void HandleFriendsListResponse (IGraphResult result)
	{
		// On error the same query is sent once more with this method as callback; a second error
		// is only logged and Friends is not notified.
		if (result.Error != null) {
			Log ("error getting friends: " + result.Error);
			if (!triedAgain) {
				Log ("trying again..");
				triedAgain = true;
				FB.API (friendListQuery, HttpMethod.GET, HandleFriendsListResponse);
			}
		} else {
			// Each non-null entry is a JSON object whose id is added to Friends and gets a picture
			// coroutine; Friends is notified once for the whole batch.
			pulledFriendData = DeserializeJSONFriends (result.RawResult);
			for (int i = 0; i < pulledFriendData.Count; i++) {
				if (pulledFriendData [i] != null) {
					Dictionary<string, object> dict = (Dictionary<string, object>)pulledFriendData [i];
					string friendId = (string)dict ["id"];
					Friends.instance.AddFriendWithId (friendId);
					StartCoroutine (GetProfilePic (friendId));
				}
			}

			NotifyFriendListUpdated ();
		}
	}

	private void NotifyFriendListUpdated ()
	{
		Friends.instance.FacebookFriendListUpdated ();
	}

	private static List<object> DeserializeJSONFriends (string response)
	{
		// Collects the data arrays under invitable_friends and friends into one list. For
		// {"friends":{"data":[{"id":"1"},{"id":"2"}]}} the result holds two entries, and when both
		// keys exist the friends entries follow the invitable ones. A missing data key or a
		// differently shaped value throws.
		Dictionary<string, object> dictionary = Json.Deserialize (response) as Dictionary<string, object>;
		object jsonData;
		List<object> retVal = new List<object>();

		if (dictionary.TryGetValue("invitable_friends", out jsonData))
			retVal = (List<object>)((Dictionary<string, object>)jsonData)["data"];

		if (dictionary.TryGetValue("friends", out jsonData))
			retVal.AddRange((List<object>)((Dictionary<string, object>)jsonData)["data"]);

		return retVal;
	}
}
