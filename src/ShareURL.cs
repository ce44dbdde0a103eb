/*
 * Builds an invite message from translated text plus an invite link carrying the escaped player
 * id. On each button click it opens Android's share chooser with that text.
 */
using UnityEngine;

public class ShareURL : MonoBehaviour {
	private string body = "";
	public Button shareButton;
	public Texture2D image;

	// Use this for initialization
	public void Start(){
        // Start must run first, because it fills the message and subscribes the button.
        body = Translate.instance.TranslateText("%game_share_invite_text%");

		string appstoreUrl = Constants.backendBaseURL + "invite/playstore?from=" + WWW.EscapeURL(Player.id);

		this.body = this.body + " " + appstoreUrl;
		
		shareButton.clicked += ShareUrl;
	}
	
	/// <summary>
	/// Uses Unity's Java bridge to build an ACTION_SEND intent of type text/plain with the message
	/// as EXTRA_TEXT. It wraps the intent in a chooser titled "Share Via" and starts it from the
	/// current Unity activity.
	/// </summary>
	public void ShareUrl () {
		Analytics.instance.InviteShareStarted();

		AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), this.body);
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share Via");
		currentActivity.Call("startActivity", chooser);
	}
}
