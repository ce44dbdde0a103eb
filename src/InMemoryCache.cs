/*
 * Keeps string values in memory, each with its own expiry time. A dictionary answers lookups,
 * while a priority queue ordered by deadline lets Set prune expired entries from its front. Reads
 * check the deadline themselves, so an expired value is hidden even before it is pruned.
 */
using System.Collections.Generic;
using Ralbevel;

public class InMemoryCache : AbstractCache
{
    private class CacheItem
    {
        public string key;
        public double deadline;
        public string value;
    }

    private Dictionary<string, CacheItem> itemsByKey = new Dictionary<string, CacheItem>();

    private PriorityQueue<CacheItem> itemsByDeadline = PriorityQueue.CreateComparingBy((CacheItem item) => item.deadline);

    public override void Set(string key, string value, int lifetimeSeconds)
    {
        // A negative lifetime stores nothing and leaves any existing value for the key in place.
        if (lifetimeSeconds < 0) {
            return;
        }

        var item = new CacheItem {
            key = key,
            deadline = TimeUtils.GetCurrentUnixTimestampSeconds() + lifetimeSeconds,
            value = value
        };

        itemsByKey[key] = item;
        // When a key is replaced, the older item stays queued until its deadline passes, and
        // DeleteExpiredItems then drops it without touching the newer entry.
        itemsByDeadline.Add(item);

        DeleteExpiredItems();
    }

    public override string GetOrNull(string key)
    {
        CacheItem item;
        if (itemsByKey.TryGetValue(key, out item)) {
            // Example: a value set at 100 with lifetime 60 gets deadline 160, so a read at 161
            // returns null.
            if (TimeUtils.GetCurrentUnixTimestampSeconds() > item.deadline) {
                return null;
            }

            return item.value;
        } else {
            return null;
        }
    }

    public override bool Has(string key)
    {
        return GetOrNull(key) != null;
    }

    public override void Delete(string key)
    {
        itemsByKey.Remove(key);
    }

    private void DeleteExpiredItems()
    {
        var now = TimeUtils.GetCurrentUnixTimestampSeconds();
        while (!itemsByDeadline.IsEmpty && itemsByDeadline.Peek().deadline < now) {
            var expired = itemsByDeadline.Take();
            CacheItem current;
            // The key may have been set again since; only the expired item leaves.
            if (itemsByKey.TryGetValue(expired.key, out current) && current == expired) {
                itemsByKey.Remove(expired.key);
            }
        }
    }
}
