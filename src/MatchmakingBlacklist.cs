/*
 * Keeps recent opponent public ids for 30 minutes each, up to 20 at a time. Expired entries are
 * pruned whenever ids are added or read, and an id added twice gets two entries.
 */
using System.Collections.Generic;
using Ralbevel;

public class MatchmakingBlacklist
{
	const int maxBlacklistedPlayerIds = 20;
	const double blacklistDurationSeconds = 30 * 60; // 30 minutes
	
	List<Entry> entries = new List<Entry>(maxBlacklistedPlayerIds);

	public void Add(ulong opponentPublicId)
	{
		RemoveExpired();
		
		// Entries are appended in time order, so index 0 is the oldest and is the one dropped to
		// make room.
		if (entries.Count == maxBlacklistedPlayerIds)
			entries.RemoveAt(0);
		
		entries.Add(new Entry
		{
			opponentPublicId = opponentPublicId,
			timeAdded = TimeUtils.GetCurrentUnixTimestampSeconds()
		});
	}

	public ulong[] GetBlacklistedOpponentPublicIds()
	{
		RemoveExpired();
		
		var blacklist = new ulong[entries.Count];
		for (int i = 0; i < entries.Count; i++)
			blacklist[i] = entries[i].opponentPublicId;
		
		return blacklist;
	}
	
	void RemoveExpired()
	{
		var cleaned = new List<Entry>(maxBlacklistedPlayerIds);
		double now = TimeUtils.GetCurrentUnixTimestampSeconds();
		foreach (var e in entries)
		{
			// An entry added at t=1000 is kept up to and including t=2800.
			if (now <= e.timeAdded + blacklistDurationSeconds)
				cleaned.Add(e);
		}
		
		entries = cleaned;
	}
	
	struct Entry
	{
		public ulong opponentPublicId;
		public double timeAdded;
	}
}
