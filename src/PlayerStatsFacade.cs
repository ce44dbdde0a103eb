/*
 * Owns the single pair of eternal and daily PlayerStats, created lazily on first access.
 * Construction loads both from disk, hooks their change events to a deferred local save, and
 * fetches the server copy. Only when that fetch succeeds are the eternal stats merged with it and
 * periodic uploads of them started.
 */
using System;
using Ralbevel;

public class PlayerStatsFacade
{
	static PlayerStatsFacade _instance = null;
	public static PlayerStatsFacade instance {
		get {
			EnsureInstanceCreated();
			return _instance;
		}
	}

	public readonly PlayerStats eternalStats;
	public readonly PlayerStats dailyStats;

	readonly LocalPlayerStatsStorage storage;
	readonly PlayerStatsClient client;
	readonly GentlePoller serverSyncer;

	public static void EnsureInstanceCreated()
	{
		if (_instance == null) {
			_instance = new PlayerStatsFacade();
		}
	}

	PlayerStatsFacade()
	{
		storage = new LocalPlayerStatsStorage();
		storage.Load(out eternalStats, out dailyStats);
		eternalStats.onStatefulMetricChange += SomeStatefulMetricChanged;
		dailyStats.onStatefulMetricChange += SomeStatefulMetricChanged;

		client = new PlayerStatsClient();
		serverSyncer = new GentlePoller(SyncToServer, 300.0, 900.0);
		// If the fetch fails the poller is never started, so eternal stats are not uploaded in
		// this session.
		client.Fetch(Player.id).WhenComplete(fetchedStats => {
			eternalStats.MergeFrom(fetchedStats);
			SomeStatefulMetricChanged();
			serverSyncer.Start();
			serverSyncer.SkipWaiting();
		}, e => {
			UnityEngine.Debug.LogWarning("Failed to fetch stats from backend: " + e);
		});
	}

	public void ForEachGameStats(Action<PlayerStats> action)
	{
		try {
			action(eternalStats);
		} catch (Exception e) {
			UnityEngine.Debug.LogError("Failed to run action on eternal PlayerStats: " + e);
		}
		try {
			action(dailyStats);
		} catch (Exception e) {
			UnityEngine.Debug.LogError("Failed to run action on daily PlayerStats: " + e);
		}
	}

	public void ClearDailyStats()
	{
		dailyStats.SetAllStatefulMetricsToZero();
		Save();
	}

	Ralbevel.CoroutineTask pendingSave = Ralbevel.CoroutineTask.Successful();

	void SomeStatefulMetricChanged()
	{
		// Coalesces changes: while a scheduled save hasn't run yet, further changes add nothing,
		// since the pending save will write the latest values anyway.
		if (pendingSave.hasCompleted) {
			pendingSave = Ralbevel.CoroutineTask.ScheduleSyncFunction(Save);
		}
	}

	void Save()
	{
		storage.Save(eternalStats, dailyStats);
	}

	Ralbevel.CoroutineTask SyncToServer()
	{
		return client.Store(Player.id, eternalStats);
	}
}
