// Stand-in for the game's servers: one HTTP request (query and form fields, body) and its reply.
using System;
using System.Collections.Specialized;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public class Request
{
    public string method;
    public string body;
    public NameValueCollection fields;

    public string this[string name]
    {
        get { return fields[name] ?? throw new ArgumentException("missing field: " + name); }
    }
}

public record Reply(int status, string contentType, string body)
{
    // Non-ASCII text is written as it is.
    static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static Reply Text(string text) { return new Reply(200, "text/plain", text); }
    public static Reply Json(JsonNode json) { return new Reply(200, "application/json", json.ToJsonString(options)); }
    public static readonly Reply NotFound = new Reply(404, "text/plain", "not found");
}
