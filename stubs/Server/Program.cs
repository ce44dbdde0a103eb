// Stand-in for the game's servers, in one process: the backend and the lobby at
// http://localhost:8080/, the event DB at http://localhost:3000/ and the room server at TCP
// localhost:1337. State is kept in memory and saved to one JSON file (beside the program, or
// --state FILE); settings, bots and hints come from config.json beside the program.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

public static class Program
{
    static State state;
    static Backend backend;
    static readonly Lobby lobby = new Lobby();

    public static int Main(string[] args)
    {
        string statePath = Path.Combine(AppContext.BaseDirectory, "server-state.json");
        if (args.Length == 2 && args[0] == "--state")
            statePath = Path.GetFullPath(args[1]);
        else if (args.Length != 0)
        {
            Console.Error.WriteLine("Usage: Server [--state FILE]");
            return 2;
        }
        state = State.Load(statePath);
        backend = new Backend(state, JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.json"))));

        var listener = new HttpListener();
        listener.Prefixes.Add("http://localhost:8080/");
        listener.Prefixes.Add("http://localhost:3000/");
        listener.Start();
        new RoomServer().Start(1337);
        Console.WriteLine("Server stand-in listening: http://localhost:8080/ http://localhost:3000/ tcp localhost:1337 (state " + statePath + ")");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            Task.Run(() => Serve(context));
        }
    }

    static void Serve(HttpListenerContext context)
    {
        HttpListenerRequest http = context.Request;
        Reply reply;
        try
        {
            var request = new Request { method = http.HttpMethod, body = new StreamReader(http.InputStream, Encoding.UTF8).ReadToEnd() };
            request.fields = HttpUtility.ParseQueryString(http.Url.Query);
            if (http.ContentType != null && http.ContentType.StartsWith("application/x-www-form-urlencoded"))
                request.fields.Add(HttpUtility.ParseQueryString(request.body));
            string path = http.Url.AbsolutePath.TrimStart('/');
            lock (state)
            {
                if (http.Url.Port == 3000)
                    reply = backend.KeepEvents(request);
                else if (path.StartsWith("api/v1/"))
                    reply = lobby.Handle(path.Substring("api/v1/".Length), request);
                else
                    reply = backend.Handle(path, request);
                if (reply.status == 200 && !path.StartsWith("api/v1/"))
                    state.Save();
            }
        }
        catch (Exception e)
        {
            reply = new Reply(400, "text/plain", e.Message);
        }
        if (reply.status != 200)
            Console.Error.WriteLine(http.HttpMethod + " " + http.Url + ": " + reply.status + " " + reply.body);
        byte[] bytes = Encoding.UTF8.GetBytes(reply.body);
        context.Response.StatusCode = reply.status;
        context.Response.ContentType = reply.contentType + "; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        // The listener drops a kept-alive connection after 15 idle seconds, racing a client that
        // reuses it: each reply closes its connection.
        context.Response.KeepAlive = false;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }
}
