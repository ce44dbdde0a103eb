// Stand-in for the game's servers: what they store, kept in memory and saved as one JSON file.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public class State
{
    // Non-ASCII text is written as it is.
    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public ulong nextPublicId = 1;
    // By device id.
    public Dictionary<string, PlayerRecord> players = new Dictionary<string, PlayerRecord>();
    // By version id (release/devel and language), then level hash, then device id.
    public Dictionary<string, Dictionary<string, Dictionary<string, ScoreRecord>>> scores = new Dictionary<string, Dictionary<string, Dictionary<string, ScoreRecord>>>();
    // By match id.
    public Dictionary<string, MatchRecord> matches = new Dictionary<string, MatchRecord>();
    // What the event DB received.
    public List<JsonNode> events = new List<JsonNode>();
    // What the endpoints that only take note received, by endpoint.
    public Dictionary<string, List<JsonNode>> received = new Dictionary<string, List<JsonNode>>();

    string path;

    public static State Load(string path)
    {
        State state = File.Exists(path) ? JsonSerializer.Deserialize<State>(File.ReadAllText(path), options) : new State();
        state.path = path;
        return state;
    }

    public void Save()
    {
        File.WriteAllText(path, JsonSerializer.Serialize(this, options));
    }
}

public class PlayerRecord
{
    public ulong publicId;
    public string platform;
    public string name = "";
    public string facebookId;
    public string deviceToken;
    public string[] friends = new string[0];
    public int mpScore;
    public int rating = 1500;
    public int rankScore;
    public int inviteRewards;
    public Dictionary<string, long> stats = new Dictionary<string, long>();
}

public class ScoreRecord
{
    public int score;
    public long timestamp;
}

public class MatchRecord
{
    public string host;
    public string guest;
    public bool friend;
    // The reportmatch reply, once the first report has moved the ratings.
    public string report;
}
