/*
 * Measures how many days a run of events has lasted, where a run breaks once more than 48 hours
 * pass after its last event. The start and latest timestamps of the current run are kept in
 * PlayerPrefs under keys derived from the counter's name. Both EventOccurred and
 * GetNumConsecutiveDaysWithEvents first call MaybeDeleteChain with the current time, so a broken
 * run is dropped before it is extended or measured. The time source can be injected for tests.
 */
using System;
using UnityEngine;
using Ralbevel;

public class ConsecutiveDaysCounter
{
    const long twentyFourHours = 24 * 3600;
    /// <summary>
    /// The gap allowed between events. It is two days, so an event at any time of the next calendar
    /// day keeps the run going.
    /// </summary>
    const long fortyEightHours = 48 * 3600;

    private readonly string firstChainedOccurrencePrefKey;
    private readonly string lastChainedOccurrencePrefKey;
    private Func<long> getCurrentTimestamp;

    private ConsecutiveDaysCounter(string name)
        : this(name, () => (long) TimeUtils.GetCurrentUnixTimestampSeconds())
    {}

    [VisibleForTests]
    public ConsecutiveDaysCounter(string name, Func<long> getCurrentTimestamp)
    {
        this.firstChainedOccurrencePrefKey = "ConsecutiveDaysCounter_first_" + name;
        this.lastChainedOccurrencePrefKey = "ConsecutiveDaysCounter_last_" + name;
        this.getCurrentTimestamp = getCurrentTimestamp;
    }

    private long? firstChainedOccurrenceTimestamp
    {
        // Null means no run is in progress.
        get { return PlayerPrefsUtil.GetLongOrNull(firstChainedOccurrencePrefKey); }
        set { PlayerPrefsUtil.SetLongOrNull(firstChainedOccurrencePrefKey, value); }
    }

    private long lastChainedOccurrenceTimestamp
    {
        // An unset key reads as 0. Any real current time is then more than 48 hours after it, so
        // the first call treats the run as broken and starts fresh.
        get { return PlayerPrefsUtil.GetLong(lastChainedOccurrencePrefKey, 0); }
        set { PlayerPrefsUtil.SetLongOrNull(lastChainedOccurrencePrefKey, value); }
    }

    public static ConsecutiveDaysCounter named(string name)
    {
        return new ConsecutiveDaysCounter(name);
    }

    public void EventOccurred()
    {
        long now = getCurrentTimestamp();
        // Runs before the update, so an event after a long gap starts a new run instead of
        // stretching the old one.
        MaybeDeleteChain(now);

        if (!firstChainedOccurrenceTimestamp.HasValue)
        {
            // Only the first event of a run sets the start. Later events move only the last
            // timestamp.
            firstChainedOccurrenceTimestamp = now;
        }
        lastChainedOccurrenceTimestamp = now;
        PlayerPrefs.Save();
    }

    public double GetNumConsecutiveDaysWithEvents()
    {
        long now = getCurrentTimestamp();
        MaybeDeleteChain(now);
        if (firstChainedOccurrenceTimestamp.HasValue)
        {
            long first = firstChainedOccurrenceTimestamp.Value;
            long last = lastChainedOccurrenceTimestamp;
            // The result is fractional and runs from first to last event, not to now. Example:
            // events at 0 and 129600 seconds give 129600 / 86400 = 1.5. A run with a single event
            // gives 0.
            return (last - first) / (double) twentyFourHours;
        }
        else
        {
            return 0.0;
        }
    }
        
    private void MaybeDeleteChain(long now)
    {
        // Example: last event at 1000 and now at 173801 gives 1000 < 173801 - 172800 = 1001, so
        // the run is broken. With now at 173800, 1000 is not below 1000 and the run survives.
        bool chainBroken = lastChainedOccurrenceTimestamp < now - fortyEightHours;
        if (chainBroken)
        {
            firstChainedOccurrenceTimestamp = null;
            // Setting last to now starts the next break check from this moment. With first left
            // null, the measured length stays 0 until an event occurs.
            lastChainedOccurrenceTimestamp = now;
            PlayerPrefs.Save();
        }
    }

    [VisibleForTests]
    public void Clear()
    {
        firstChainedOccurrenceTimestamp = null;
        // Deleting the key makes the last timestamp read as 0 again, the same as a counter that
        // was never used.
        PlayerPrefs.DeleteKey(lastChainedOccurrencePrefKey);
    }
}
