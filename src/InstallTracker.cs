/*
 * Reports this install once to a registration URL, sending the advertising ID when the platform
 * provides a usable one and otherwise the Android ID on Android. A flag in PlayerPrefs is set only
 * after a successful request, so later calls to TrackInstallation retry until one succeeds. The
 * editor and all platforms other than Android and iOS are skipped. Control goes from
 * TrackInstallation to an asynchronous advertising-ID callback, or straight to the fallback, and
 * both end in MakeTrackingRequest.
 */
using UnityEngine;
using Ralbevel;

public static class InstallTracker
{
    static bool installationTracked
    {
        get { return PlayerPrefs.GetInt("installationTracked", 0) != 0; }
        set {
            PlayerPrefs.SetInt("installationTracked", value ? 1 : 0);
            // Saved at once, so the flag survives even if the app quits soon after.
            PlayerPrefs.Save();
        }
    }

    public static void TrackInstallation()
    {
        if (installationTracked)
            return;
        if (Application.isEditor)
        {
            Debug.Log("Not tracking installation in editor.");
            return;
        }
        if (Application.platform != RuntimePlatform.Android 
         && Application.platform != RuntimePlatform.IPhonePlayer)
        {
            Debug.Log("Not tracking installation on platform " + Application.platform);
            return;
        }

        // RequestAdvertisingIdentifierAsync returns false when the platform can't supply the ID.
        // In that case the callback does not run, and the fallback is called directly.
        if (!Application.RequestAdvertisingIdentifierAsync(GotIDFA))
        {
            // Can't do that with this platform.
            NoIDFA();
        }
    }

    private static void GotIDFA(string advertisingId, bool trackingEnabled, string errorMsg)
    {
        // The advertising ID is used only when tracking is enabled and the ID passed both checks.
        // Otherwise control goes to the same fallback as a platform without one.
        if (trackingEnabled && advertisingId != null && advertisingId != "00000000-0000-0000-0000-000000000000")
        {
            MakeTrackingRequest(advertisingId, androidId:null, gamerId:null);
        }
        else
        {
            NoIDFA();
        }
    }

    private static void NoIDFA()
    {
        string androidId = null;
        // Always null here, so MakeTrackingRequest never receives a gamer ID from this path.
        string gamerId = null;

        // On iOS no Android ID is read, so with no advertising ID all three values are null and
        // MakeTrackingRequest logs an error and stops.
        if (Application.platform == RuntimePlatform.Android)
            androidId = GetAndroidId();
        MakeTrackingRequest(ifa:null, androidId:androidId, gamerId:gamerId);
    }

    private static void MakeTrackingRequest(string ifa, string androidId, string gamerId)
    {
        // At least one identifier is needed. If none is present the install stays unflagged and is
        // tried again on a later call.
        if (ifa == null && androidId == null && gamerId == null)
        {
            Debug.LogError("IDFA, AndroidID and Gamer ID are all missing. Can't track this install.");
            return;
        }

        string platform;
        switch (Application.platform)
        {
        case RuntimePlatform.Android: platform = "android"; break;
        case RuntimePlatform.IPhonePlayer: platform = "ios"; break;
        default: Debug.LogError("Unexpected platform: " + Application.platform); return;
        }

        var client = new HttpClient();
        var form = new WWWForm();
        form.AddField("platform", platform);
        if (ifa != null)
            form.AddField("ifa", ifa);
        if (androidId != null)
            form.AddField("android_id", androidId);
        if (gamerId != null)
            form.AddField("gamer_id", gamerId);
        // The request has a deadline of 20 and its body is ignored. The flag is set only on
        // success, so a failed request is repeated the next time TrackInstallation is called.
        client.PostForm(Constants.registerInstallationURL, form, new Deadline(20)).IgnoreBody()
            .WhenSucceeded(() =>
        {
            installationTracked = true;
        });
    }

    private static string GetAndroidId()
    {
        // Reaches the current Android activity through JNI, to get the content resolver that
        // Settings.Secure needs.
        var classObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var activityObject = classObject.GetStatic<AndroidJavaObject>("currentActivity");

        var contentResolverObject = activityObject.Call<AndroidJavaObject>("getContentResolver");

        var secureClassObject = new AndroidJavaClass("android.provider.Settings$Secure");
        // Calls Settings.Secure.getString(contentResolver, "android_id"), which returns the
        // device's Android ID as a string.
        return secureClassObject.CallStatic<string>("getString", contentResolverObject, "android_id");
    }
}
