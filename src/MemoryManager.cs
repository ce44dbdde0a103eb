/*
 * Runs timed garbage collection and persists session stats so that the next launch can report
 * them. Update collects at most every 15 minutes while CurrentGame.activity is false, and saves
 * the elapsed time, memory warning count and collection count every 5 seconds. Awake reports the
 * snapshot saved by the previous run and then deletes it.
 */
using UnityEngine;
using System;

public class MemoryManager : MonoBehaviour
{
	static MemoryManager _instance = null;

	private float lastCollect;
	private float lastStatsUpdate;
	private float minInterval = 20;

	private const float statsUpdateInterval = 5f;
	private bool unloadedUnusedAssets;

	private int mWarnings;
	private int gcCollects;

	public static MemoryManager instance {
		get {
			if (_instance == null)
			{
				var go = new GameObject ("MemoryManager");
				_instance = go.AddComponent<MemoryManager> ();
			}
			return _instance;
		}
	}

	void Awake ()
	{
		// Overrides the field's initial 20, so timed collections are at least 900 seconds apart.
		minInterval = 15 * 60;
		Debug.Log ("Memorymanager awake");

		if (_instance != null && _instance != this) {
			Debug.LogWarning ("MemoryManager already exists, destroying this one");
			Destroy (gameObject);
			return;
		}

		if (_instance == null) {
			_instance = this;
		}

		DontDestroyOnLoad(this);

		if (PlayerPrefs.HasKey ("sessionstats")) {
			var values = PlayerPrefs.GetString ("sessionstats").Split ('\n');
			// Stored as "time\nwarnings\ncollects", e.g. "312.5\n1\n3"; a string with any other
			// field count is deleted without being reported.
			if (values.Length == 3) {
				Analytics.instance.ReportSession (float.Parse (values [0]), int.Parse (values [1]), int.Parse (values [2]));
			}			
			PlayerPrefs.DeleteKey ("sessionstats");
		}
	}

	private void Update ()
	{
		if (lastCollect + minInterval < Time.time && !CurrentGame.activity) { // Only when there are no animated characters visible
			CollectGarbage ();
		}

		if (lastStatsUpdate + statsUpdateInterval < Time.time) {
			lastStatsUpdate = Time.time;
			PlayerPrefs.SetString ("sessionstats", Time.time.ToString () + "\n" + mWarnings + "\n" + gcCollects);
		}
	}

	public void CollectGarbage ()
	{
		Debug.Log ("MM: Collecting garbage");
		gcCollects++;

		System.GC.Collect ();
		lastCollect = Time.time;
	}

	public void MaybeCollectGarbage ()
	{
		if (lastCollect + minInterval < Time.time) {
			CollectGarbage ();
		}
	}

	public void MemoryWarningReceived ()
	{
		Debug.Log ("MM: warning received");
		mWarnings++;

		CollectGarbage ();
		// Resources.UnloadUnusedAssets runs only on the first warning of a run; later warnings
		// only collect.
		if (!unloadedUnusedAssets)
		{
			unloadedUnusedAssets = true;
			Resources.UnloadUnusedAssets ();
		}
	}
}
