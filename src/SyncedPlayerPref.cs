using UnityEngine;

/// <summary>
/// Cross Platform Sync utility class
/// </summary>
public class SyncedPlayerPref
{
	private string key;
	private string needsSyncKey;

	public SyncedPlayerPref (string key)
	{
		this.key = key;
		this.needsSyncKey = key + "_needsSync";
	}

	public bool needsSync {
		get {
			return PlayerPrefs.GetInt (needsSyncKey, 0) != 0;
		}
		private set {
			PlayerPrefs.SetInt (needsSyncKey, value ? 1 : 0);
			PlayerPrefs.Save ();
		}
	}

	public string GetString (string defaultValue)
	{
		return PlayerPrefs.GetString (key, defaultValue);
	}

	/// <summary>
	/// Set value that gets uploaded to the other CrossPlatformPlayerPrefs when they sync up
	/// </summary>
	public void SetString (string newValue)
	{
		string old = PlayerPrefs.GetString (key);
		if (old != newValue) {
			PlayerPrefs.SetString (key, newValue);
			needsSync = true;
		}
	}

	/// <summary>
	/// Check if uploaded value still needs to be synced
	/// </summary>
	/// <param name="valueThatWasSynced">the value that was just synced. No action is taken unless the current value matches this value. This is so that values that have changed again while the last value was being synced don't get marked as synced erroneously.</param>
	public void MarkSynced (string valueThatWasSynced)
	{
		if (GetString (null) == valueThatWasSynced) {
			needsSync = false;
		}
	}

}
