/*
 * Saves and loads the eternal and daily player stats as one JSON file in the persistent data path,
 * storing only stateful metrics as name and value pairs. When loading, whichever part fails falls
 * back to fresh, empty stats.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

public class LocalPlayerStatsStorage {
	public LocalPlayerStatsStorage() {
	}

	public void Save(PlayerStats eternalStats, PlayerStats dailyStats) {
		SerializedState serializableState = new SerializedState {
			eternalStats = PlayerStatsToSerialized(eternalStats),
			dailyStats = PlayerStatsToSerialized(dailyStats)
		};

		string jsonState = JsonUtility.ToJson(serializableState);
		File.WriteAllText(filePath, jsonState, Encoding.UTF8);
	}

	public bool Load(out PlayerStats eternalStats, out PlayerStats dailyStats) {
		if (File.Exists(filePath)) {
			string serializedState = File.ReadAllText(filePath, Encoding.UTF8);
			// If parsing throws, this default value stays. Its metrics arrays are null, so the
			// foreach in PlayerStatsFromSerialized throws into the catches below.
			SerializedState deserializedState = new SerializedState();
			try {
				deserializedState = JsonUtility.FromJson<SerializedState>(serializedState);
			} catch (Exception e) {
				// A file cut short, say by an interrupted save: both stats start afresh below.
				Debug.LogError("Failed to read the stats file: " + e);
			}
			try {
				eternalStats = PlayerStatsFromSerialized(deserializedState.eternalStats);
			} catch (Exception e) {
				Debug.LogError("Failed to load eternalStats: " + e);
				eternalStats = new PlayerStats();
			}
			try {
				dailyStats = PlayerStatsFromSerialized(deserializedState.dailyStats);
			} catch (Exception e) {
				Debug.LogError("Failed to load dailyStats: " + e);
				dailyStats = new PlayerStats();
			}
			// Returns true whenever the file exists, whether or not its contents parsed.
			return true;
		} else {
			eternalStats = new PlayerStats();
			dailyStats = new PlayerStats();
			return false;
		}
	}

	static readonly string filePath = Application.persistentDataPath + Path.DirectorySeparatorChar + "PlayerStats.json";

	[Serializable]
	struct SerializedState {
		public SerializedPlayerStats eternalStats, dailyStats;
	}

	static SerializedPlayerStats PlayerStatsToSerialized(PlayerStats gameStats) {
		Dictionary<string, long> metrics = gameStats.GetStatefulMetricValues();
		// Values are copied in dictionary enumeration order, and the array is sized to the metric
		// count so every slot is filled.
		SerializedStatefulMetric[] serializedMetrics = new SerializedStatefulMetric[metrics.Count];
		int i = 0;
		foreach (KeyValuePair<string, long> metricEntry in metrics) {
			serializedMetrics[i] = new SerializedStatefulMetric {
				name = metricEntry.Key,
				value = metricEntry.Value
			};
			i++;
		}
		return new SerializedPlayerStats {
			metrics = serializedMetrics
		};
	}

	static PlayerStats PlayerStatsFromSerialized(SerializedPlayerStats serializedGameStats) {
		PlayerStats gameStats = new PlayerStats();
		// Each entry is set on its own. A name that is not a stateful metric throws
		// KeyNotFoundException, which is logged and skipped while the other entries still load.
		foreach (SerializedStatefulMetric m in serializedGameStats.metrics) {
			try {
				gameStats.SetStatefulMetricValue(m.name, m.value);
			} catch (Exception e) {
				Debug.LogError("Error setting serialized metric " + m.name + ": " + e);
			}
		}
		return gameStats;
	}

	[Serializable]
	struct SerializedPlayerStats {
		public SerializedStatefulMetric[] metrics;
	}

	[Serializable]
	struct SerializedStatefulMetric {
		public string name;
		public long value;
	}
}
