// Stand-in for the game's lobby (api/v1/ under the backend address), as LobbyClient uses it:
// players announce their presence in a universe, two matchmaking players of one language within
// the asked skill difference who have not blacklisted each other find each other, and a presence
// not announced again for presenceSeconds expires. Kept in memory only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public class Lobby
{
    const double presenceSeconds = 60;

    class Presence
    {
        public string status;
        public string languageCode;
        public double skillRating;
        public string[] blacklist = new string[0];
        public string opponent;
        public DateTime seen;
    }

    // By universe and player id.
    readonly Dictionary<(string, string), Presence> players = new Dictionary<(string, string), Presence>();

    public Reply Handle(string path, Request request)
    {
        foreach (var expired in players.Where(p => (DateTime.UtcNow - p.Value.seen).TotalSeconds > presenceSeconds).ToList())
            players.Remove(expired.Key);
        JsonNode json = JsonNode.Parse(request.body);
        switch (path)
        {
        case "ping":
            return Reply.Json(new JsonObject());
        case "announcePresence":
            if (!players.TryGetValue(Key(json), out var presence))
                players[Key(json)] = presence = new Presence();
            presence.status = (string)json["status"];
            presence.languageCode = (string)json["languageCode"];
            presence.skillRating = (double)json["skillRating"];
            presence.seen = DateTime.UtcNow;
            return Reply.Json(new JsonObject());
        case "findSkillBasedMatch":
            return Reply.Json(new JsonObject { ["playerId"] = FindMatch(json) ?? "" });
        case "leave":
            players.Remove(Key(json));
            return Reply.Json(new JsonObject());
        default:
            return Reply.NotFound;
        }
    }

    // The opponent's id, kept for both players until they leave; null while there is none.
    string FindMatch(JsonNode json)
    {
        var key = Key(json);
        if (!players.TryGetValue(key, out var p))
            return null;
        p.blacklist = json["blacklistedPlayerIds"]?.AsArray().Select(id => (string)id).ToArray() ?? new string[0];
        double maxSkillDifference = (double)json["maxSkillDifference"];
        if (p.opponent == null)
        {
            var other = players.Where(o => o.Key.Item1 == key.Item1 && o.Key.Item2 != key.Item2 && o.Value.opponent == null
                    && o.Value.status == "Matchmaking" && o.Value.languageCode == p.languageCode
                    && Math.Abs(o.Value.skillRating - p.skillRating) <= maxSkillDifference
                    && !p.blacklist.Contains(o.Key.Item2) && !o.Value.blacklist.Contains(key.Item2))
                .OrderBy(o => Math.Abs(o.Value.skillRating - p.skillRating)).FirstOrDefault();
            if (other.Value != null)
            {
                p.opponent = other.Key.Item2;
                other.Value.opponent = key.Item2;
            }
        }
        return p.opponent;
    }

    static (string, string) Key(JsonNode json)
    {
        return ((string)json["universe"] ?? throw new ArgumentException("no universe"),
            (string)json["playerId"] ?? throw new ArgumentException("no playerId"));
    }
}
