// Stand-in for the game's backend: the endpoints of Constants, in the request and reply forms of
// the game's clients (Backend, HighscoreService, PlayerScoreStorage, PlayerStatsClient,
// GameConfigFromBackend, LegalDocs, InstallTracker, MultiplayerBotIdentity, Analytics,
// DebugLogSender), computed from the stored state and config.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

/// <summary>
/// Handle looks up the path in the endpoints table and hands the request to that handler; an
/// unknown path gets Reply.NotFound. The handlers read and change one shared State: players by
/// device id, scores by version id, level and device, matches by match id, and the records that
/// Keep appends (with a time stamp) for endpoints that only store what they are sent. A device id
/// with no player makes Player throw an ArgumentException. Ratings move by the Elo formula with
/// factor 32: between equal ratings a win gives +16 and a loss gives -16.
/// </summary>
public class Backend
{
    const int highscoresPerLevel = 10;
    const int ratingFactor = 32;

    readonly State state;
    readonly JsonNode config;
    readonly Dictionary<string, Func<Request, Reply>> endpoints;

    public Backend(State state, JsonNode config)
    {
        this.state = state;
        this.config = config;
        endpoints = new Dictionary<string, Func<Request, Reply>>
        {
            ["createplayer"] = CreatePlayer,
            ["status"] = Status,
            ["setname"] = SetName,
            ["setfb"] = SetFb,
            ["notification"] = r => Keep("notification", Fields(r)),
            ["updatefriends"] = UpdateFriends,
            ["gameconfig"] = r => Reply.Json(config["gameconfig"]),
            ["addscore"] = AddScore,
            ["myscores"] = MyScores,
            ["highscores"] = HighScores,
            ["friendscores"] = FriendScores,
            ["scorerank"] = ScoreRank,
            ["hints"] = Hints,
            ["playerstats"] = PlayerStats,
            ["levelstats"] = r => Keep("levelstats", Fields(r)),
            ["getbot"] = GetBot,
            ["botgame"] = BotGame,
            ["creatematch"] = CreateMatch,
            ["reportmatch"] = ReportMatch,
            ["latest_legal_docs"] = r => Reply.Json(config["latest_legal_docs"]),
            ["approve_legal_doc"] = r => Keep("approve_legal_doc", Fields(r)),
            ["analytics_opt_out"] = r => Keep("analytics_opt_out", Fields(r)),
            ["flurry_objection"] = r => Keep("flurry_objection", Fields(r)),
            ["register_installation"] = r => Keep("register_installation", Fields(r)),
            ["send_debug_logs"] = r => Keep("send_debug_logs", JsonNode.Parse(r.body)),
        };
    }

    public Reply Handle(string path, Request request)
    {
        return endpoints.TryGetValue(path, out var endpoint) ? endpoint(request) : Reply.NotFound;
    }

    // The event DB: a JSON object whose "events" array holds the records.
    public Reply KeepEvents(Request request)
    {
        JsonArray events = JsonNode.Parse(request.body)["events"]?.AsArray() ?? throw new ArgumentException("no events");
        state.events.AddRange(events);
        return Reply.Text("OK");
    }

    Reply CreatePlayer(Request r)
    {
        if (state.players.ContainsKey(r["did"]))
            return Reply.Text("EXISTS");
        state.players[r["did"]] = new PlayerRecord { publicId = state.nextPublicId++, platform = r.fields["platform"] };
        return Reply.Text("OK");
    }

    Reply Status(Request r)
    {
        PlayerRecord p = Player(r["did"]);
        string socialHash = Md5(OrEmpty(p.facebookId) + OrEmpty(p.deviceToken));
        return Lines("OK", p.name, p.mpScore, p.rating, socialHash, p.inviteRewards, p.rankScore, p.publicId);
    }

    // The checks of PlayerNameService.ValidateNameLocally, the separators of the list replies,
    // and one name a player.
    Reply SetName(Request r)
    {
        PlayerRecord p = Player(r["did"]);
        string name = r.fields["name"] ?? "";
        if (name.Length > 18)
            return Reply.Text("NAME_TOO_LONG");
        if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(new[] { '\n', '\r', ',', ';' }) >= 0)
            return Reply.Text("INVALID_NAME");
        if (state.players.Values.Any(o => o != p && string.Equals(o.name, name, StringComparison.OrdinalIgnoreCase)))
            return Reply.Text("NAME_IN_USE");
        p.name = name;
        return Reply.Text("OK");
    }

    Reply SetFb(Request r)
    {
        PlayerRecord p = Player(r["did"]);
        p.facebookId = r["fbid"];
        p.deviceToken = r["token"];
        return Reply.Text("OK");
    }

    // One line a friend who plays: publicId;name;facebookId;mpScore;rating;rankScore.
    Reply UpdateFriends(Request r)
    {
        PlayerRecord p = Player(r["did"]);
        p.friends = r["friendList"].Split(',', StringSplitOptions.RemoveEmptyEntries);
        return Reply.Text(string.Join("\n", Friends(p.friends).Values.Select(f =>
            string.Join(";", f.publicId, f.name, f.facebookId, f.mpScore, f.rating, f.rankScore))));
    }

    Reply AddScore(Request r)
    {
        Player(r["did"]);
        int score = int.Parse(r["score"]);
        if (!state.scores.ContainsKey(r["verid"]))
            state.scores[r["verid"]] = new Dictionary<string, Dictionary<string, ScoreRecord>>();
        if (!state.scores[r["verid"]].TryGetValue(r["level"], out var level))
            state.scores[r["verid"]][r["level"]] = level = new Dictionary<string, ScoreRecord>();
        if (!level.TryGetValue(r["did"], out var old) || score > old.score)
            level[r["did"]] = new ScoreRecord { score = score, timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
        return Reply.Text("OK");
    }

    Reply MyScores(Request r)
    {
        var lines = Levels(r["verid"]).Where(l => l.Value.ContainsKey(r["did"]))
            .Select(l => string.Join(",", l.Key, l.Value[r["did"]].score, l.Value[r["did"]].timestamp));
        return Reply.Text(string.Join("\n", lines.Prepend("myscores:")));
    }

    // The top of each level and of "total": rank,who,levelHash,name,score,rankScore, where who is
    // 1 for the asking player, 2 for a friend of theirs and 0 for others.
    Reply HighScores(Request r)
    {
        string[] friends = state.players.TryGetValue(r.fields["did"] ?? "", out var asking) ? asking.friends : new string[0];
        var lines = new List<string> { "highscores:" };
        foreach (var level in Ranked(r["verid"]))
        {
            foreach (var entry in level.Value.OrderByDescending(e => e.Value.score).ThenBy(e => e.Value.timestamp).Take(highscoresPerLevel))
            {
                PlayerRecord p = state.players[entry.Key];
                int who = entry.Key == r.fields["did"] ? 1 : friends.Contains(p.facebookId) ? 2 : 0;
                int rank = 1 + level.Value.Values.Count(o => o.score > entry.Value.score);
                lines.Add(string.Join(",", rank, who, level.Key, p.name, entry.Value.score, p.rankScore));
            }
        }
        return Reply.Text(string.Join("\n", lines));
    }

    // The friends' scores, best first in each level: name,levelHash,score,rankScore; nothing at
    // all for an empty friend list.
    Reply FriendScores(Request r)
    {
        string[] ids = r["friendList"].Split(',', StringSplitOptions.RemoveEmptyEntries);
        if (ids.Length == 0)
            return Reply.Text("");
        var friends = Friends(ids);
        var lines = new List<string> { "friendscores:" };
        foreach (var level in Levels(r["verid"]))
        {
            foreach (var entry in level.Value.Where(e => friends.ContainsKey(e.Key)).OrderByDescending(e => e.Value.score))
                lines.Add(string.Join(",", friends[entry.Key].name, level.Key, entry.Value.score, friends[entry.Key].rankScore));
        }
        return Reply.Text(string.Join("\n", lines));
    }

    // 1 + the number of other players with a better score in the level (or "total").
    Reply ScoreRank(Request r)
    {
        int score = int.Parse(r["score"]);
        Ranked(r["verid"]).TryGetValue(r["levelhash"], out var level);
        int better = level == null ? 0 : level.Count(e => e.Key != r["did"] && e.Value.score > score);
        return Reply.Text((1 + better).ToString());
    }

    Reply Hints(Request r)
    {
        JsonArray hints = config["hints"][r["lang"]]?.AsArray();
        return hints == null ? Reply.NotFound : Reply.Text(string.Join("\n", hints.Select(h => (string)h)));
    }

    // GET: {"stats":[{"name":..,"value":..}]}; POST the same form stores the values.
    Reply PlayerStats(Request r)
    {
        PlayerRecord p = Player(r["did"]);
        if (r.method == "POST")
        {
            foreach (JsonNode entry in JsonNode.Parse(r.body)["stats"]?.AsArray() ?? new JsonArray())
                p.stats[(string)entry["name"]] = (long)entry["value"];
            return Reply.Text("OK");
        }
        var stats = new JsonArray(p.stats.Select(s => (JsonNode)new JsonObject { ["name"] = s.Key, ["value"] = s.Value }).ToArray());
        return Reply.Json(new JsonObject { ["stats"] = stats });
    }

    // The bot of config.json whose rating is nearest the player's.
    Reply GetBot(Request r)
    {
        int rating = state.players.TryGetValue(r.fields["did"] ?? "", out var p) ? p.rating : 1500;
        JsonNode bot = config["bots"].AsArray().OrderBy(b => Math.Abs((int)b["rating"] - rating)).First();
        return Reply.Json(bot);
    }

    // OK, then the player's new rank score and rating.
    Reply BotGame(Request r)
    {
        PlayerRecord p = Player(r["did"]);
        JsonNode bot = config["bots"].AsArray().FirstOrDefault(b => b["id"].ToString() == r["bot_id"]);
        bool won = r["bot_won"] == "0";
        int change = RatingChange(p.rating, bot == null ? 1500 : (int)bot["rating"], won ? 1 : 0);
        Rate(p, change, won, !won);
        Keep("botgame", Fields(r));
        return Lines("OK", p.rankScore, p.rating);
    }

    Reply CreateMatch(Request r)
    {
        if (!state.matches.TryGetValue(r["match"], out var match))
            state.matches[r["match"]] = match = new MatchRecord();
        if (r["host"] == "1")
            match.host = r["did"];
        else
            match.guest = r["did"];
        match.friend = r.fields["friend"] == "1";
        return Reply.Text("OK");
    }

    // result: 1 draw, 2 host won, 3 guest won. The first report moves the ratings; both get
    // OK, then in host-guest order the ratings before, their changes and the new rank scores.
    Reply ReportMatch(Request r)
    {
        if (!state.matches.TryGetValue(r["match"], out var match) || (match.host != r["did"] && match.guest != r["did"]))
            throw new ArgumentException("no such match for this player");
        if (match.report == null)
        {
            int result = int.Parse(r["result"]);
            if (result < 1 || result > 3)
                throw new ArgumentException("bad result: " + result);
            PlayerRecord host = FindPlayer(match.host), guest = FindPlayer(match.guest);
            double hostPoints = result == 2 ? 1 : result == 3 ? 0 : 0.5;
            int hostBefore = host.rating, guestBefore = guest.rating;
            int hostChange = RatingChange(hostBefore, guestBefore, hostPoints), guestChange = RatingChange(guestBefore, hostBefore, 1 - hostPoints);
            Rate(host, hostChange, result == 2, result == 3);
            Rate(guest, guestChange, result == 3, result == 2);
            match.report = string.Join("\n", "OK", hostBefore, guestBefore, hostChange, guestChange, host.rankScore, guest.rankScore);
        }
        return Reply.Text(match.report);
    }

    static int RatingChange(int rating, int opponentRating, double points)
    {
        double expected = 1 / (1 + Math.Pow(10, (opponentRating - rating) / 400.0));
        return (int)Math.Round(ratingFactor * (points - expected));
    }

    static void Rate(PlayerRecord p, int change, bool won, bool lost)
    {
        p.rating += change;
        if (won)
        {
            p.rankScore++;
            p.mpScore++;
        }
        if (lost && p.rankScore > 0)
            p.rankScore--;
    }

    Reply Keep(string endpoint, JsonNode record)
    {
        if (!state.received.TryGetValue(endpoint, out var list))
            state.received[endpoint] = list = new List<JsonNode>();
        list.Add(record);
        return Reply.Text("OK");
    }

    static JsonObject Fields(Request r)
    {
        var record = new JsonObject { ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
        foreach (string key in r.fields.AllKeys)
        {
            if (key != null)
                record[key] = r.fields[key];
        }
        return record;
    }

    PlayerRecord Player(string deviceId)
    {
        return state.players.TryGetValue(deviceId, out var p) ? p : throw new ArgumentException("no such player: " + deviceId);
    }

    // A player who never reported the match start plays with the starting values, unstored.
    PlayerRecord FindPlayer(string deviceId)
    {
        return deviceId != null && state.players.TryGetValue(deviceId, out var p) ? p : new PlayerRecord();
    }

    // By device id.
    Dictionary<string, PlayerRecord> Friends(string[] facebookIds)
    {
        return state.players.Where(p => !string.IsNullOrEmpty(p.Value.facebookId) && facebookIds.Contains(p.Value.facebookId))
            .ToDictionary(p => p.Key, p => p.Value);
    }

    Dictionary<string, Dictionary<string, ScoreRecord>> Levels(string versionId)
    {
        return state.scores.TryGetValue(versionId, out var levels) ? levels : new Dictionary<string, Dictionary<string, ScoreRecord>>();
    }

    // The levels, and "total": each player's level scores summed.
    Dictionary<string, Dictionary<string, ScoreRecord>> Ranked(string versionId)
    {
        var levels = new Dictionary<string, Dictionary<string, ScoreRecord>>(Levels(versionId));
        levels["total"] = levels.Values.SelectMany(l => l).GroupBy(e => e.Key)
            .ToDictionary(g => g.Key, g => new ScoreRecord { score = g.Sum(e => e.Value.score), timestamp = g.Max(e => e.Value.timestamp) });
        return levels;
    }

    static Reply Lines(params object[] lines)
    {
        return Reply.Text(string.Join("\n", lines));
    }

    static string OrEmpty(string s)
    {
        return string.IsNullOrEmpty(s) ? "empty" : s;
    }

    static string Md5(string s)
    {
        return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
    }
}
