/*
 * Reads and writes a device's stats on the backend as JSON. Each request is keyed by the device ID
 * and given a 15-second deadline.
 */
using System;
using System.Collections.Generic;
using Ralbevel;

public class PlayerStatsClient
{
	public PlayerStatsClient()
	{
		httpClient = Backend.instance.httpClient;
	}

	public CoroutineTask<PlayerStats> Fetch(string deviceId)
	{
		string url = HttpClient.BuildURL(
			Constants.playerStatsURL,
			"did", deviceId
		);
		return httpClient.Get(url, new Deadline(15.0))
			.AsJson<GetPlayerStatsResponse>()
			.Transform(response => {
				PlayerStats gameStats = new PlayerStats();
				if (response.stats != null) {
					foreach (PlayerStatsEntry entry in response.stats) {
						// Entries whose names aren't stateful here are ignored, including the
						// stateless ones that Store sends, so an unknown server name can't throw.
						if (gameStats.IsStatefulMetric(entry.name)) {
							gameStats.SetStatefulMetricValue(entry.name, entry.value);
						}
					}
				}
				return gameStats;
			});
	}

	public CoroutineTask Store(string deviceId, PlayerStats stats)
	{
		string url = HttpClient.BuildURL(
			Constants.playerStatsURL,
			"did", deviceId
		);
		var entries = new List<PlayerStatsEntry>();
		// Sends all metrics, stateless ones included, though Fetch reads back only the stateful
		// ones.
		foreach(var entry in stats.GetMetricValues()) {
			entries.Add(new PlayerStatsEntry { name = entry.Key, value = entry.Value });
		}
		SetPlayerStatsRequest payload = new SetPlayerStatsRequest { stats = entries.ToArray() };
		// The response body is discarded; the task only reports whether the post succeeded.
		return httpClient.PostJsonObject(url, payload, new Deadline(15.0)).IgnoreBody();
	}

	Ralbevel.HttpClient httpClient;

	[Serializable]
	struct GetPlayerStatsResponse
	{
		public PlayerStatsEntry[] stats;
	}

	[Serializable]
	struct PlayerStatsEntry
	{
		public string name;
		public long value;
	}

	[Serializable]
	struct SetPlayerStatsRequest
	{
		public PlayerStatsEntry[] stats;
	}
}
