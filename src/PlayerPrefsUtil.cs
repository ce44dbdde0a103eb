/*
 * Stores enums and 64-bit integers in PlayerPrefs as strings, with fallbacks for missing or
 * unreadable entries.
 */
using UnityEngine;

public static class PlayerPrefsUtil
{
	public static void SetEnum<T>(string key, T value)
	{
		// Enums are saved by member name.
		string strValue = System.Enum.GetName (typeof(T), value);
		PlayerPrefs.SetString (key, strValue);
	}

	public static T GetEnum<T>(string key, T defaultValue)
	{
		string strDefaultValue = System.Enum.GetName (typeof(T), defaultValue);

		string strValue = PlayerPrefs.GetString (key, strDefaultValue);

		// A stored string that no longer parses as a member of T logs a warning and yields
		// defaultValue.
		try {
			return (T)System.Enum.Parse (typeof(T), strValue);
		} catch (System.Exception ex) {
			Debug.LogWarning (string.Format ("Invalid enum {0} value for PlayerPrefs key {1}: {2} ({3})", typeof(T).Name, key, strValue, ex));
			return defaultValue;
		}
	}

	public static long GetLong (string key, long defaultValue = 0)
	{
		// A missing key reads back as the text of defaultValue, and text that fails long.TryParse
		// also gives defaultValue.
		string storedString = PlayerPrefs.GetString (key, defaultValue.ToString ());
		long output;
		if (!long.TryParse (storedString, out output)) {
			return defaultValue;
		}
		return output;
	}

	public static void SetLong (string key, long value)
	{
		PlayerPrefs.SetString (key, value.ToString ());
	}

	public static long? GetLongOrNull (string key)
	{
		// Unlike GetLong, a missing or unparsable entry is reported as null rather than as a
		// default.
		if (!PlayerPrefs.HasKey (key)) {
			return null;
		}
		var value = PlayerPrefs.GetString (key, string.Empty);
		long v;
		if (long.TryParse (value, out v)) {
			return v;
		} else {
			return null;
		}
	}

	public static void SetLongOrNull (string key, long? value)
	{
		if (value.HasValue) {
			PlayerPrefs.SetString (key, value.ToString ());
		} else {
			// Null removes the key, so GetLongOrNull then returns null.
			PlayerPrefs.DeleteKey (key);
		}
	}
}
