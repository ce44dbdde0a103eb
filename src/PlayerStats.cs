/*
 * Defines metrics and the PlayerStats set that groups them by name. Stateful metrics hold their
 * own value and can be set, zeroed, persisted and merged; the one stateless metric reads the
 * unlocked level on each access. Every stateful metric's onChange is forwarded to the single
 * onStatefulMetricChange event, so a listener hears a change to any stateful metric.
 */
using System;
using System.Collections.Generic;

public abstract class Metric
{
	public string name { get; private set; }
	public abstract long value { get; }

	public Metric(string name)
	{
		this.name = name;
	}
}

public class PlayerStats
{
	public readonly StatefulMetric mostConsecutiveDaysPlayed;
	public readonly StatelessMetric unlockedLevelIndex;
	public readonly Counter multiplayerGamesPlayed;
	public readonly Counter multiplayerGamesWon;
	public readonly StatefulMetric longestMultiplayerWinStreak;
	public readonly Counter gemsUsed;
	public readonly StatefulMetric longestWordFound;
	public readonly StatefulMetric highestMultiplier;
	public readonly Counter wordsSolved;
	public readonly Counter newLevelsUnlocked;
	public readonly StatefulMetric eternalAchievementRewardsObtained;

	public PlayerStats()
	{
		mostConsecutiveDaysPlayed = AddStateful(new StatefulMetric("mostConsecutiveDaysPlayed"));
		unlockedLevelIndex = AddStateless(new StatelessMetric("unlockedLevelIndex", () => Level.unlockedLevel));
		multiplayerGamesPlayed = AddStateful(new Counter("multiplayerGamesPlayed"));
		multiplayerGamesWon = AddStateful(new Counter("multiplayerGamesWon"));
		longestMultiplayerWinStreak = AddStateful(new StatefulMetric("longestMultiplayerWinStreak"));
		gemsUsed = AddStateful(new Counter("gemsUsed"));
		longestWordFound = AddStateful(new StatefulMetric("longestWordFound"));
		highestMultiplier = AddStateful(new StatefulMetric("highestMultiplier"));
		wordsSolved = AddStateful(new Counter("wordsSolved"));
		newLevelsUnlocked = AddStateful(new Counter("newLevelsUnlocked"));
		eternalAchievementRewardsObtained = AddStateful(new StatefulMetric("eternalAchievementRewardsObtained"));

		// Runs after every AddStateful call, so all stateful metrics registered above are hooked;
		// a metric added after this loop would not be.
		foreach (StatefulMetric metric in statefulMetrics.Values) {
			metric.onChange += StatefulMetricChanged;
		}
	}

	public event Action onStatefulMetricChange = () => {};

	T AddStateful<T>(T metric) where T: StatefulMetric
	{
		// Dictionary.Add throws on a duplicate name, so every metric name must be unique across
		// stateful and stateless metrics.
		allMetrics.Add(metric.name, metric);
		statefulMetrics.Add(metric.name, metric);
		return metric;
	}

	T AddStateless<T>(T metric) where T: StatelessMetric
	{
		allMetrics.Add(metric.name, metric);
		return metric;
	}

	public bool IsStatefulMetric(string metricName)
	{
		return statefulMetrics.ContainsKey(metricName);
	}

	public Dictionary<string, long> GetMetricValues()
	{
		Dictionary<string, long> values = new Dictionary<string, long>();
		foreach (var pair in allMetrics) {
			// Includes the stateless unlockedLevelIndex, evaluated at the time of the call; the
			// stateful-only variant below is what local storage saves.
			values[pair.Key] = pair.Value.value;
		}
		return values;
	}

	public Dictionary<string, long> GetStatefulMetricValues()
	{
		Dictionary<string, long> values = new Dictionary<string, long>();
		foreach (var pair in statefulMetrics) {
			values[pair.Key] = pair.Value.value;
		}
		return values;
	}

	public void SetStatefulMetricValue(string metricName, long value)
	{
		// Throws KeyNotFoundException for a name that is not stateful, including
		// unlockedLevelIndex.
		statefulMetrics[metricName].SetValue(value);
	}

	public void SetAllStatefulMetricsToZero()
	{
		foreach (StatefulMetric metric in statefulMetrics.Values) {
			metric.SetValue(0);
		}
	}

	public void MergeFrom(PlayerStats otherStats)
	{
		foreach(var pair in statefulMetrics) {
			string metricName = pair.Key;
			StatefulMetric localMetric = pair.Value;
			long otherValue = otherStats.statefulMetrics[metricName].value;
			// Keeps the better value of each metric. With StatefulMetric's own IsWorseThan the
			// higher number wins: local 3 and other 5 becomes 5, while local 5 and other 3 stays
			// 5. otherStats must contain every local stateful name, or the lookup throws.
			if (localMetric.IsWorseThan(otherValue)) {
				localMetric.SetValue(otherValue);
			}
		}
	}

	readonly Dictionary<string, Metric> allMetrics = new Dictionary<string, Metric>();
	readonly Dictionary<string, StatefulMetric> statefulMetrics = new Dictionary<string, StatefulMetric>();

	void StatefulMetricChanged()
	{
		onStatefulMetricChange();
	}
}
