/*
 * Keeps the player's best score per level, both in a local JSON file and on the server.
 * Initialisation must run after levels load: it sizes the per-level array and reads the file. It
 * then fetches the server's scores, takes any with a newer timestamp, and uploads every entry
 * still marked unsaved. Recording a better score stamps it with the current time, writes the file
 * and starts an upload; a successful upload marks the entry saved and the file is written again.
 * Until initialisation the array is empty, so recording fails and lookups by index throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralbevel;
using UnityEngine;

public class PlayerScoreStorage
{
    /// <summary>
    /// isSavedRemotely stays false until an upload succeeds for this exact score. The timestamp, in
    /// Unix seconds, decides whether the local or the server score wins.
    /// </summary>
    [Serializable]
    struct PlayerScoreEntry
    {
        public int score;
        public long timestamp;
        public bool isSavedRemotely;
    }

    /// <summary>
    /// Only levels with a score are stored: entryIndices[i] is the level index of entries[i], so
    /// the two arrays must have the same length.
    /// </summary>
    [Serializable]
    struct LocalStorageData
    {
        public int[] entryIndices;
        public PlayerScoreEntry[] entries;
    }

    class PrefsKey
    {
        public static string ForScore(string levelHash) => "HS_" + levelHash;
        public static string ForTimestamp(string levelHash) => "HS_T_" + levelHash;
        public static string ForIsSavedRemotely(string levelHash) => "HS_S_" + levelHash;
    }

    public static readonly PlayerScoreStorage instance = new PlayerScoreStorage();

    // One entry per level; null means no score yet.
    PlayerScoreEntry?[] scoresPerLevel;

    public PlayerScoreStorage()
    {
        scoresPerLevel = new PlayerScoreEntry?[0];
    }

    string versionId => Player.verid;
    string playerId => Player.id;
    /// <summary>
    /// One file per version id, so scores saved under another version are not loaded.
    /// </summary>
    string storageFilePath => Application.persistentDataPath + Path.DirectorySeparatorChar + "PlayerScoreStorage_" + versionId + ".json";
    int numLevels => Level.lastLevelIndex + 1;

    public void InitAfterLevelsHaveBeenLoadedAndPlayerCreated()
    {
        // Note: This depends upon levels having been loaded, which has to happen
        // after the constructor of this class (which is too early).

        scoresPerLevel = new PlayerScoreEntry?[numLevels];
        // Must come after the resize, because loaded entries are placed by index and entries
        // outside the current level count are dropped.
        LoadLocalScores();

        // The locally cached scores could be outdated if the player used another
        // device to play, so we need to fetch the latest scores from the server.
        var deadlineToLoadFromServer = new Ralbevel.Deadline(15);
        // Uploads wait for the server load, so a newer server score has already replaced the local
        // one and is not sent back. The success and failure paths both upload whatever is still
        // unsaved.
        TryToLoadPlayerScoresFromServer(deadlineToLoadFromServer)
            .WhenComplete(
                // Send any scores that aren't on the server. This should
                // only happen if the last attempt to save to the server failed.
                TryToSendAllUnsavedScoresToServer,

                error =>
                {
                    Debug.LogWarning("Failed to load scores from server. Using"
                        + " locally stored scores. Error: " + error);
                    TryToSendAllUnsavedScoresToServer();
                });
    }

    void LoadLocalScores()
    {
        if (!File.Exists(storageFilePath))
        {
            // This will happen on first install.
            return;
        }

        try
        {
            string contents = File.ReadAllText(storageFilePath);
            var data = JsonUtility.FromJson<LocalStorageData>(contents);
            if (data.entryIndices == null || data.entries == null)
            {
                // This can happen on first install if we start using scores in
                // a newer version of the game.  It can also happen if the
                // application is terminated during the writing of this file.
                return;
            }
            // Mismatched arrays cannot be paired, so the whole file is rejected and every level
            // stays without a score.
            if (data.entryIndices.Length != data.entries.Length)
            {
                throw new Exception(
                    "invalid locally stored scores: entries length != entryIndices length");
            }
            for (int i = 0; i < data.entries.Length; i++)
            {
                int levelIndex = data.entryIndices[i];
                // Indices outside the current level range are skipped instead of throwing.
                if (0 <= levelIndex && levelIndex < scoresPerLevel.Length)
                {
                    scoresPerLevel[levelIndex] = data.entries[i];
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load local scores: " + e);
        }
    }

    /// <summary>
    /// Returns true only when the score beats the stored one. Whether or not the score is new, a
    /// stored score that has not reached the server is sent again, so replaying a level also
    /// retries a failed upload.
    /// </summary>
    public bool RecordNewScoreIfBetter(int levelIndex, int score)
    {
        if (levelIndex < 0)
        {
            Debug.LogError("Attempt to record new score for tutorial level");
            return false;
        }

        if (levelIndex >= scoresPerLevel.Length)
        {
            Debug.LogError("Attempt to record new score for nonexistent level");
            return false;
        }

        // No score counts as -1, so any score of 0 or more is new on an unplayed level. An equal
        // score is not new and keeps the old timestamp.
        bool isNewScore = score > GetScoreOrMinus1ForLevel(levelIndex);

        if (isNewScore)
        {
            var scoreEntry = new PlayerScoreEntry
            {
                score = score,
                timestamp = (long)Ralbevel.TimeUtils.GetCurrentUnixTimestampSeconds(),
                isSavedRemotely = false
            };
            scoresPerLevel[levelIndex] = scoreEntry;
            // Written before the upload starts, so the score survives even if the upload never
            // completes; it stays marked unsaved until then.
            SaveScoresLocally();
        }

        // Send the score to the server if it hasn't been saved there yet.
        if (scoresPerLevel[levelIndex] != null)
        {
            if (scoresPerLevel[levelIndex].Value.isSavedRemotely == false)
            {
                // On success the entry is marked saved in memory, and this second write persists
                // that flag.
                TryToSendScoreToServer(levelIndex, new Ralbevel.Deadline(10))
                    .WhenSucceeded(SaveScoresLocally);
            }
        }

        return isNewScore;
    }

    /// <summary>
    /// levelIndex must lie within the array; an out-of-range index throws.
    /// </summary>
    public bool IsLevelPlayed(int levelIndex)
    {
        return scoresPerLevel[levelIndex] != null;
    }

    public int? GetScoreForLevel(int levelIndex)
    {
        return scoresPerLevel[levelIndex] == null ? (int?) null :
            scoresPerLevel[levelIndex].Value.score;
    }

    public int GetScoreOrMinus1ForLevel(int levelIndex)
    {
        return GetScoreForLevel(levelIndex) ?? -1;
    }

    /// <summary>
    /// Sums the stored bests; unplayed levels add nothing. With no scores, or before
    /// initialisation, the sum is 0.
    /// </summary>
    public int GetTotalScore()
    {
        int sum = 0;
        for (int levelIndex = 0; levelIndex < scoresPerLevel.Length; levelIndex++)
        {
            if (scoresPerLevel[levelIndex] != null)
            {
                sum += scoresPerLevel[levelIndex].Value.score;
            }
        }
        return sum;
    }

    /// <summary>
    /// Rebuilds the whole file from memory and writes only levels that have a score. Example:
    /// scores on levels 0 and 3 give entryIndices [0,3] with the two matching entries.
    /// </summary>
    void SaveScoresLocally()
    {
        var entryIndices = new List<int>();
        var entries = new List<PlayerScoreEntry>();

        for (int i = 0; i < scoresPerLevel.Length; i++)
        {
            if (scoresPerLevel[i] != null)
            {
                entryIndices.Add(i);
                entries.Add(scoresPerLevel[i].Value);
            }
        }

        var data = new LocalStorageData
        {
            entryIndices = entryIndices.ToArray(),
            entries = entries.ToArray()
        };

        string json = JsonUtility.ToJson(data);
        File.WriteAllText(storageFilePath, json);
    }

    /// <summary>
    /// The response is applied only when the request succeeds; a failed request leaves the local
    /// scores as they are.
    /// </summary>
    CoroutineTask TryToLoadPlayerScoresFromServer(Deadline deadline)
    {
        string url = HttpClient.BuildURL(
            Constants.myscoresURL,
            "did", playerId,
            "verid", versionId);

        return Backend.instance.httpClient.Get(url, deadline).AsString().AndThen(response =>
        {
            AcceptPlayerScoresFromServer(response);
        });
    }

    /// <summary>
    /// Expects a "myscores:" line, then levelHash,score,timestamp per line. A server score replaces
    /// the local one only if its timestamp is later, and a level with no local score counts as
    /// timestamp 0. Example: local 1000 and server 1200 take the server score, marked saved; server
    /// 900 keeps the local score for upload. A parse error stops at the bad line but keeps rows
    /// already applied, and the file is written in either case.
    /// </summary>
    void AcceptPlayerScoresFromServer(string response)
    {
        try
        {
            string[] lines = response.Split('\n');
            if (lines[0] != "myscores:")
            {
                throw new Exception(
                    "Didn't find expected 'myscores:' header in response");
            }

            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.Length == 0)
                {
                    continue;
                }

                string[] sub = line.Split(',');
                if (sub.Length < 3)
                {
                    throw new Exception(
                        "myscores response contained invalid line: " + line);
                }

                string levelHash = sub[0];
                int score = int.Parse(sub[1]);
                long timestamp = long.Parse(sub[2]);

                // Hashes that match no known level, or give a negative index, are logged and
                // skipped.
                int? levelIndexNullable = Level.GetLevelIndexByHash(levelHash);
                if (levelIndexNullable != null && levelIndexNullable >= 0)
                {
                    long currentScoreTimestamp =
                        scoresPerLevel[levelIndexNullable.Value] == null ? 0 :
                        scoresPerLevel[levelIndexNullable.Value].Value.timestamp;

                    if (timestamp > currentScoreTimestamp)
                    {
                        // Server has a newer score than us.
                        var scoreEntry = new PlayerScoreEntry
                        {
                            score = score,
                            timestamp = timestamp,
                            isSavedRemotely = true
                        };
                        scoresPerLevel[levelIndexNullable.Value] = scoreEntry;
                    }
                    else
                    {
                        // We have a newer score than the server. We should
                        // upload it to the server later on.
                    }
                }
                else
                {
                    Debug.LogWarning("myscores returned score for unknown"
                        + " level hash: " + levelHash);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Error parsing myscores response: " + e);
        }

        SaveScoresLocally();
    }

    /// <summary>
    /// Starts one upload per unsaved score, each with its own 10-second deadline. The file is
    /// written once, after all uploads have finished, whatever their outcome.
    /// </summary>
    void TryToSendAllUnsavedScoresToServer()
    {
        var tasks = new List<CoroutineTask>();
        for (int i = 0; i < numLevels; i++)
        {
            if (scoresPerLevel[i] != null)
            {
                if (scoresPerLevel[i].Value.isSavedRemotely == false)
                {
                    tasks.Add(TryToSendScoreToServer(i, new Ralbevel.Deadline(10)));
                }
            }
        }

        if (tasks.Count > 0)
        {
            CoroutineTask.AwaitAll(tasks.ToArray()).WhenSucceededOrFailed(() =>
            {
                // We update scoresPerLevel assuming that scores would be
                // accepted by the server. Now is the time to persist those
                // changes.
                SaveScoresLocally();
            });
        }
    }

    /// <summary>
    /// Sends the current best together with a hash built from the level hash, score, player id,
    /// version id and a fixed suffix. After success, the entry is marked saved only if it still
    /// holds the sent score. Example: sending 500 while 650 is recorded in the meantime leaves 650
    /// unsaved for a later try. Failures are only logged.
    /// </summary>
    CoroutineTask TryToSendScoreToServer(int levelIndex, Ralbevel.Deadline deadline)
    {
        var storedEntry = scoresPerLevel[levelIndex];
        if (storedEntry == null)
        {
            return CoroutineTask.Successful();
        }
        var scoreEntry = scoresPerLevel[levelIndex].Value;
        int score = scoreEntry.score;

        string md5hash = Md5.Encode(
            Level.GetLevelHash(levelIndex) + score + playerId + versionId +
            "SCORE_HASH_SALT_PLACEHOLDER");

        string url = HttpClient.BuildURL(
            Constants.addScoreURL,
            "did", playerId,
            "verid", versionId,
            "level", Level.GetLevelHash(levelIndex),
            "score", score,
            "hash", md5hash);

        // Memory is updated here but not written to disk; callers persist the change afterwards.
        return Backend.instance.httpClient.Get(url, deadline).IgnoreBody().AndThen(() =>
        {
            var currentEntry = scoresPerLevel[levelIndex];
            if (currentEntry != null)
            {
                scoreEntry = currentEntry.Value;
                if (scoreEntry.score == score)
                {
                    // Server now has this score.
                    scoreEntry.isSavedRemotely = true;
                    scoresPerLevel[levelIndex] = scoreEntry;
                }
            }
        }).Catch(error =>
        {
            Debug.LogWarning($"Failed to save level {levelIndex} score to server: {error}");
        });
    }
}
