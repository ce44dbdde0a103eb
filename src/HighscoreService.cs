/*
 * Fetches the online high-score and friend-score lists, caches them, and merges the local player's
 * own score into them for display. Public getters read the player's stored score and get the raw
 * list text: from the disk cache for 900 seconds, otherwise from one shared in-flight request. The
 * text is parsed into per-level-hash lists, the player's rank is optionally fetched and kept in
 * memory for 5 seconds, and then the player row is inserted and ranks are corrected. A parse
 * failure deletes the cached text so the next call refetches, and it yields an empty list rather
 * than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralbevel;
using UnityEngine;

public class HighscoreService
{
    /// <summary>
    /// One row of a displayed list. scoreRank is the 1-based position, or null when unknown, such
    /// as the player's row when the rank request failed. isPlayer marks the local player's row;
    /// isFriend marks a friend's row.
    /// </summary>
    public struct ScoreEntry
    {
        public int score;
        public int? scoreRank;
        public int? playerRankScore;
        public string username;
        public bool isPlayer;
        public bool isFriend;
    }

    /// <summary>
    /// Raw list text stays on disk for 900 seconds (15 minutes). Rank lookups are kept in memory
    /// for only 5 seconds, so a rank for the same score is reused only briefly.
    /// </summary>
    const int scoreListCacheLifetimeSeconds = 900;
    const int rankCacheLifetimeSeconds = 5;

    readonly PlayerScoreStorage playerScoreStorage; 
    LocalDiskCache diskCache;
    InMemoryCache rankCache;

    /// <summary>
    /// In-flight requests for the raw list text. While one is still running, later callers get the
    /// same task instead of starting a second request.
    /// </summary>
    Ralbevel.CoroutineTask<string> taskToGetNewHighScores;
    Ralbevel.CoroutineTask<string> taskToGetNewFriendScores;

    /// <summary>
    /// Sorts the highest score first. For equal scores, two known ranks sort by ascending rank, and
    /// an entry without a rank goes before one with a rank. Example: a = 900 and b = 700 give 700 -
    /// 900 = -200, so a comes first.
    /// </summary>
    readonly Comparison<ScoreEntry> orderingByDescendingScore = (a, b) =>
    {
        if (a.score != b.score)
        {
            return b.score - a.score;
        }
        if (a.scoreRank != null && b.scoreRank != null)
        {
            return a.scoreRank.Value - b.scoreRank.Value;
        }
        if (a.scoreRank != null) return +1;
        if (b.scoreRank != null) return -1;
        return 0;
    };

    /// <summary>
    /// Single shared instance, bound to the shared score storage.
    /// </summary>
    public static readonly HighscoreService instance =
        new HighscoreService(PlayerScoreStorage.instance);

    private HighscoreService(PlayerScoreStorage playerScoreStorage)
    {
        this.playerScoreStorage = playerScoreStorage;
        diskCache = new LocalDiskCache("HighscoreService");
        rankCache = new InMemoryCache();
    }

    /// <summary>
    /// Cache keys and request parameters both carry the version id, so cached lists from another
    /// version are not read back.
    /// </summary>
    string versionId => Player.verid;
    string playerId => Player.id;

    string highScoresCacheKey => $"high-scores_{versionId}";
    string friendScoresCacheKey => $"friend-scores_{versionId}";

    /// <summary>
    /// Example: level hash "total" and score 1200 give the key "rank-total-1200". A changed score
    /// therefore misses the cache and triggers a new rank request.
    /// </summary>
    string GetRankCacheKey(string levelHash, int score) =>
        $"rank-{levelHash}-{score}";

    /// <summary>
    /// GetTotalScore returns an int, never null, so the total list always gets a player row mixed
    /// in, even when the sum is 0.
    /// </summary>
    public CoroutineTask<ScoreEntry[]> GetTotalHighScores(
        bool mixInPlayerScoreEvenIfBelowTopList,
        Deadline deadline)
    {
        int? playerScore = playerScoreStorage.GetTotalScore();
        return GetHighScoresForLevelHash("total", playerScore, mixInPlayerScoreEvenIfBelowTopList, deadline);
    }

    public CoroutineTask<ScoreEntry[]> GetHighScoresForLevel(
        int levelIndex,
        bool mixInPlayerScoreEvenIfBelowTopList,
        Deadline deadline)
    {
        string levelHash = Level.GetLevelHash(levelIndex);
        // The player score is null for an unplayed level, and in that case the server list is
        // returned without a player row.
        int? playerScore = playerScoreStorage.GetScoreForLevel(levelIndex);
        return GetHighScoresForLevelHash(levelHash, playerScore, mixInPlayerScoreEvenIfBelowTopList, deadline);
    }

    /// <summary>
    /// Pipeline: raw text, then the parsed dictionary, then a rank request for the player's score,
    /// then the merge. A parse failure becomes an empty dictionary and a rank failure becomes a
    /// null rank, so the result still completes whenever the list text itself was obtained.
    /// </summary>
    CoroutineTask<ScoreEntry[]> GetHighScoresForLevelHash(
        string levelHash,
        int? playerScore,
        bool mixInPlayerScoreEvenIfBelowTopList,
        Deadline deadline)
    {
        return GetHighScoresResponse(deadline)
            .Transform(serverResponse =>
            {
                try
                {
                    return ParseHighScoresFromServer(serverResponse);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(
                        "Failed to parse high scores from server: " + e.Message);
                    // Dropping the cached text makes the next call request a fresh copy instead of
                    // re-reading the same bad text for up to 900 seconds.
                    diskCache.Delete(highScoresCacheKey);
                    return new Dictionary<string, List<ScoreEntry>>();
                }
            })
            .TransformAsync(scores =>
                GetRankForLevelHash(levelHash, playerScore, deadline)
                .Catch(e =>
                {
                    Debug.LogWarning($"Failed to get rank for player score: {e}");
                    // A null rank leaves the player row unranked; the merge then fills the rank
                    // from the row's position or leaves it null.
                    return null;
                })
                .Transform(playerScoreRank =>
                {
                    if (!scores.TryGetValue(levelHash, out var levelScores))
                    {
                        // This could happen if there are no online high scores
                        // for the given level, or possibly even if parsing
                        // the high scores from the server totally failed.
                        // Either way, the right thing to do is to proceed with
                        // an empty list.
                        levelScores = new List<ScoreEntry>();
                    }
                    return playerScore == null ? levelScores.ToArray() :
                        MixInPlayerScoreEntry(levelScores, playerScore.Value,
                            playerScoreRank, mixInPlayerScoreEvenIfBelowTopList);
                }));
    }

    /// <summary>
    /// Any player row sent by the server is replaced by one built from the current local score and
    /// profile, and the list is sorted again. When the caller does not want the player shown below
    /// the cut and the server had not listed them, a player row that sorts last is dropped again.
    /// Ranks are then corrected: a trailing player row keeps its rank unless that rank is smaller
    /// than the list length; otherwise every row is renumbered 1..n.
    /// </summary>
    ScoreEntry[] MixInPlayerScoreEntry(
        IEnumerable<ScoreEntry> scores,
        int playerScore,
        int? playerScoreRank,
        bool mixInPlayerScoreEvenIfBelowTopList)
    {
        // Remove the player score from the list, replacing with their current
        // score, and sort the result.

        var newScores = new List<ScoreEntry>(scores);

        // Checked before the removal below, because afterwards no row is marked as the player.
        bool listedAlready = newScores.Any(entry => entry.isPlayer);

        newScores.RemoveAll(entry => entry.isPlayer);
        newScores.Add(new ScoreEntry {
            score = playerScore,
            scoreRank = playerScoreRank,
            username = Player.name,
            playerRankScore = Player.rankScore,
            isPlayer = true,
            isFriend = false
        });
        // At equal score, the new player row can land before server rows that have ranks when its
        // own rank is null, following the comparison above.
        newScores.Sort(orderingByDescendingScore);

        // Example: in a 10-row list where the player scores below the tenth row, the player sorts
        // to position 11 and is removed, so 10 rows are returned. A player scoring between two
        // rows stays in, and the list grows to 11.
        if (!mixInPlayerScoreEvenIfBelowTopList && !listedAlready)
        {
            // Keep the original length of the list if we're not supposed to
            // mix in the player's score if they are below the cut.

            if (newScores[newScores.Count - 1].isPlayer)
            {
                newScores.RemoveAt(newScores.Count - 1);
            }
        }

        // Correct the rank numbering, which could be wrong now because the
        // player's rank changed or because they passed someone in rank.

        if (newScores.Count == 0)
        {
            // Reached when the input list was empty and the player row was then removed above.
            return newScores.ToArray();
        }

        if (newScores[newScores.Count - 1].isPlayer)
        {
            var playerScoreEntry = newScores[newScores.Count - 1];
            // Example: with 10 server rows, the player sorts last as row 11 with a stale server
            // rank of 7; since 7 < 11, the rank becomes 11. A server rank of 250 is kept, since it
            // already lies past the list.
            if (playerScoreEntry.scoreRank != null &&
                playerScoreEntry.scoreRank < newScores.Count)
            {
                playerScoreEntry.scoreRank = newScores.Count;
            }
            newScores[newScores.Count - 1] = playerScoreEntry;
        }
        else
        {
            // The player sits inside the list here, so positions are rewritten as 1..n in list
            // order and the server's ranks are replaced.
            for (int i = 0; i < newScores.Count; i++)
            {
                var scoreEntry = newScores[i];
                scoreEntry.scoreRank = i + 1;
                // Entries are structs, so the modified copy must be written back for the change to
                // stick.
                newScores[i] = scoreEntry;
            }
        }

        return newScores.ToArray();
    }

    public CoroutineTask<ScoreEntry[]> GetFriendScoresForLevel(
        int levelIndex, Deadline deadline)
    {
        string levelHash = Level.GetLevelHash(levelIndex);
        int? playerScore = playerScoreStorage.GetScoreForLevel(levelIndex);
        return GetFriendScoresForLevelHash(levelHash, playerScore, deadline);
    }

    /// <summary>
    /// Friend lists take the same path as high scores but without a rank request. The player row is
    /// added with a null rank and is dropped again if it sorts last, because friend rows are never
    /// marked as the player.
    /// </summary>
    CoroutineTask<ScoreEntry[]> GetFriendScoresForLevelHash(
        string levelHash, int? playerScore, Deadline deadline)
    {
        return GetFriendScoresResponse(deadline)
            .Transform(serverResponse =>
            {
                try
                {
                    return ParseFriendScoresFromServer(serverResponse);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(
                        "Failed to parse friend scores from server: "
                        + e.Message);
                    // As with high scores, the bad cached text is removed so the next call
                    // refetches it.
                    diskCache.Delete(friendScoresCacheKey);
                    return new Dictionary<string, List<ScoreEntry>>();
                }
            })
            .Transform(scores => scores.TryGetValue(levelHash, out var levelScores)
                ? levelScores : new List<ScoreEntry>())
            .Transform(levelScores => playerScore == null ? levelScores.ToArray() :
                MixInPlayerScoreEntry(levelScores, playerScore.Value,
                    playerScoreRank: null, mixInPlayerScoreEvenIfBelowTopList: false));
    }

    /// <summary>
    /// The global rank is the rank of the total score under the level hash "total". It shares the
    /// 5-second rank cache with the total high-score list.
    /// </summary>
    public CoroutineTask<int?> GetPlayerGlobalRank(Deadline deadline)
    {
        int? playerScore = playerScoreStorage.GetTotalScore();
        return GetRankForLevelHash("total", playerScore, deadline);
    }

    CoroutineTask<int?> GetRankForLevelHash(
        string levelHash, int? score, Deadline deadline)
    {
        // No score means nothing to rank, so the task completes at once with null and no request
        // is made.
        if (score == null)
        {
            return CoroutineTask.FromResult<int?>(null);
        }

        string cacheKey = GetRankCacheKey(levelHash, score.Value);
        string cachedResponse = rankCache.GetOrNull(cacheKey);
        if (cachedResponse != null)
        {
            // Cached values are stored with rank.ToString(), so this parse reads back the same
            // integer.
            return CoroutineTask.FromResult<int?>(int.Parse(cachedResponse));
        }

        string url = HttpClient.BuildURL(
            Constants.scorerankURL,
            "verid", versionId,
            "did", playerId,
            "levelhash", levelHash,
            "score", score.ToString());

        // The body is parsed as a bare integer. A non-numeric body makes int.Parse throw inside
        // the task, and GetHighScoresForLevelHash turns that failure into a null rank.
        return Backend.instance.httpClient.Get(url, deadline)
            .AsString()
            .Transform(s =>
            {
                int rank = int.Parse(s);
                rankCache.Set(cacheKey, rank.ToString(), rankCacheLifetimeSeconds);
                return (int?) rank;
            });
    }

    /// <summary>
    /// Expects a "highscores:" first line, then one row per line as
    /// rank,playerIndicator,levelHash,username,score,playerRankScore; fields past the sixth are
    /// ignored. Rows are grouped by level hash in server order. Example: "3,1,total,user1,1200,40"
    /// becomes rank 3 for the player in the "total" list. An indicator of 1 marks the player, 2
    /// marks a friend, and any other value marks neither.
    /// </summary>
    Dictionary<string, List<ScoreEntry>> ParseHighScoresFromServer(string serverResponse)
    {
        string[] lines = serverResponse.Split('\n');

        // The highscores URL returns different formats depending upon the
        // request, and we have to infer it from the response.  The default
        // request is just for "high scores", so that's the current assumption,
        // but if the format of the response becomes ambiguous then the backend
        // should return a format that we can use to infer the type of response.

        if (lines[0] != "highscores:")
        {
            throw new Exception(
                "Didn't find expected 'highscores:' header in response");
        }

        var result = new Dictionary<string, List<ScoreEntry>>();
        for (int i = 1; i < lines.Length; i++)
        {
            // Blank lines, such as the one left after a trailing newline, are skipped.
            if (lines[i].Length == 0)
            {
                continue;
            }

            var sub = lines[i].Split(',');
            // A short row or a non-numeric field throws and fails the whole parse; the caller then
            // falls back to an empty dictionary.
            if (sub.Length < 6)
            {
                throw new Exception("Invalid line in highscores: " + lines[i]);
            }
            int rank = int.Parse(sub[0]);
            int playerIndicator = int.Parse(sub[1]);
            string levelHash = sub[2];
            string username = sub[3];
            int score = int.Parse(sub[4]);
            int playerRankScore = int.Parse(sub[5]);

            if (!result.ContainsKey(levelHash))
            {
                result.Add(levelHash, new List<ScoreEntry>());
            }

            result[levelHash].Add(new ScoreEntry
            {
                score = score,
                scoreRank = rank,
                playerRankScore = playerRankScore,
                username = username,
                isPlayer = playerIndicator == 1,
                isFriend = playerIndicator == 2
            });
        }
        return result;
    }

    /// <summary>
    /// Expects a "friendscores:" first line, then rows of username,levelHash,score,playerRankScore.
    /// No rank is sent, so each row's rank is its line number in the response.
    /// </summary>
    Dictionary<string, List<ScoreEntry>> ParseFriendScoresFromServer(string serverResponse)
    {
        var result = new Dictionary<string, List<ScoreEntry>>();

        // An empty body is what the no-friends shortcut below produces, so it parses to an empty
        // dictionary instead of failing the header check.
        if (serverResponse == string.Empty)
        {
            return result;
        }

        string[] lines = serverResponse.Split('\n');

        if (lines[0] != "friendscores:")
        {
            throw new Exception(
                "Didn't find expected 'friendscores:' header in response");
        }

        for (int i = 1; i < lines.Length; i++)
        {
            if (lines[i].Length == 0)
            {
                continue;
            }

            var sub = lines[i].Split(',');
            if (sub.Length < 4)
            {
                throw new Exception("Invalid line in friendscores: " + lines[i]);
            }
            string username = sub[0];
            string levelHash = sub[1];
            int score = int.Parse(sub[2]);
            int playerRankScore = int.Parse(sub[3]);

            if (!result.ContainsKey(levelHash))
            {
                result.Add(levelHash, new List<ScoreEntry>());
            }

            result[levelHash].Add(new ScoreEntry
            {
                score = score,
                scoreRank = i,
                playerRankScore = playerRankScore,
                username = username,
                isPlayer = false,
                isFriend = true
            });
        }
        return result;
    }

    /// <summary>
    /// Requests the list text only to fill the disk cache. It finishes at once if fresh text is
    /// already cached, and failures are logged here.
    /// </summary>
    public CoroutineTask StartUpdatingCachedHighScoresIfStale(Deadline deadline)
    {
        return GetHighScoresResponse(deadline)
            .IgnoreValue()
            .Catch(e =>
            {
                Debug.LogWarning($"Failed to update high scores from server: {e}");
            });
    }

    /// <summary>
    /// Checks the disk cache first, then an unfinished shared request, then starts a new request.
    /// Only the Transform attached by the caller that started the request writes the cache; callers
    /// who join the running task get the raw text without writing it again.
    /// </summary>
    CoroutineTask<string> GetHighScoresResponse(Deadline deadline)
    {
        string cachedResponse = diskCache.GetOrNull(highScoresCacheKey);

        if (cachedResponse != null)
        {
            return CoroutineTask.FromResult(cachedResponse);
        }

        if (taskToGetNewHighScores != null && !taskToGetNewHighScores.hasCompleted)
        {
            return taskToGetNewHighScores;
        }

        string url = HttpClient.BuildURL(
            Constants.highscoresURL,
            "did", playerId,
            "verid", versionId);

        taskToGetNewHighScores = Backend.instance.httpClient.Get(url, deadline)
            .AsString();

        return taskToGetNewHighScores.Transform(result =>
        {
            diskCache.Set(highScoresCacheKey, result, scoreListCacheLifetimeSeconds);
            return result;
        });
    }

    public CoroutineTask StartUpdatingCachedFriendScoresIfStale(Deadline deadline)
    {
        return GetFriendScoresResponse(deadline)
            .IgnoreValue()
            .Catch(e =>
            {
                Debug.LogWarning($"Failed to update friend scores from server: {e}");
            });
    }

    /// <summary>
    /// Same order as for high scores, but with a POST carrying the friend ID list and the version
    /// as a URL parameter. The cache key does not depend on which friends were sent, so a changed
    /// friend list shows up only after the 900 seconds or after ClearCaches.
    /// </summary>
    CoroutineTask<string> GetFriendScoresResponse(Deadline deadline)
    {
        if (Friends.instance.GetFriendList().Count == 0)
        {
            // Avoid a round trip to the server. It would still return 200,
            // but we know that the server behavior is to return an empty
            // string in this situation. 
            return CoroutineTask.FromResult(string.Empty);
        }

        string cachedResponse = diskCache.GetOrNull(friendScoresCacheKey);
        if (cachedResponse != null)
        {
            return CoroutineTask.FromResult(cachedResponse);
        }

        if (taskToGetNewFriendScores != null && !taskToGetNewFriendScores.hasCompleted)
        {
            return taskToGetNewFriendScores;
        }

        string url = HttpClient.BuildURL(Constants.friendscoreURL,
            "verid", versionId);

        var form = new UnityEngine.WWWForm();
        form.AddField("friendList", GetCommaDelimitedFriendIDList());

        taskToGetNewFriendScores = Backend.instance.httpClient.PostForm(url, form, deadline)
            .AsString();

        return taskToGetNewFriendScores.Transform(result =>
        {
            diskCache.Set(friendScoresCacheKey, result, scoreListCacheLifetimeSeconds);
            return result;
        });
    }

    /// <summary>
    /// Example: friends with IDs 11 and 22 give "11,22". GetFriendScoresResponse returns before
    /// calling this when there are no friends.
    /// </summary>
    string GetCommaDelimitedFriendIDList()
    {
        var friends = Friends.instance.GetFriendList();
        var friendIDStrings = new string[friends.Count];
        for (int i = 0; i < friends.Count; i++)
        {
            friendIDStrings[i] = friends[i].facebookId.ToString();
        }
        return string.Join(",", friendIDStrings);
    }

    /// <summary>
    /// Only the two list texts are removed; the in-memory rank cache is not cleared here.
    /// </summary>
    public void ClearCaches()
    {
        diskCache.Delete(highScoresCacheKey);
        diskCache.Delete(friendScoresCacheKey);
    }
}
