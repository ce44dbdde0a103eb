// Stand-in for the game's room server (TCP), as RoomServerClient uses it. A client sends frames
// "<TYPE> <length>\n<payload>" and gets "<TYPE> <length> <sender>\n<payload>". HELLO {"room":..}
// joins a room, two members a room (a third gets ROOM_FULL and is let go); WELCOME {"memberId",
// "otherMembers"} answers it and ENTERED {"memberId"} goes to the other member; BCAST is relayed
// to the others with the sender's member id; BYE or a dropped connection leaves the room and the
// others get EXITED {"memberId"}. Kept in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

public class RoomServer
{
    const int membersPerRoom = 2;

    class Member
    {
        public int id;
        public string room;
        public Stream stream;
    }

    readonly Dictionary<string, List<Member>> rooms = new Dictionary<string, List<Member>>();
    int nextMemberId = 1;

    public void Start(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    void Serve(TcpClient client)
    {
        var member = new Member { stream = client.GetStream() };
        var reader = new BufferedStream(member.stream);
        lock (rooms)
            member.id = nextMemberId++;
        try
        {
            while (true)
            {
                string[] header = ReadLine(reader)?.Split(' ');
                if (header == null || header.Length != 2)
                    break;
                byte[] payload = new byte[int.Parse(header[1])];
                reader.ReadExactly(payload);
                if (header[0] == "BYE")
                    break;
                lock (rooms)
                {
                    if (!Receive(member, header[0], payload))
                        break;
                }
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("Room server: member " + member.id + ": " + e.Message);
        }
        lock (rooms)
            Leave(member);
        client.Close();
    }

    // Returns false when the connection is to be let go.
    bool Receive(Member member, string type, byte[] payload)
    {
        switch (type)
        {
        case "HELLO":
            string room = (string)JsonNode.Parse(payload)["room"] ?? "";
            if (member.room != null)
                return true;
            if (!rooms.TryGetValue(room, out var members))
                rooms[room] = members = new List<Member>();
            if (members.Count >= membersPerRoom)
            {
                Send(member, "ROOM_FULL", 0, new byte[0]);
                return false;
            }
            var others = new JsonArray(members.Select(m => (JsonNode)m.id.ToString()).ToArray());
            Send(member, "WELCOME", 0, Json(new JsonObject { ["memberId"] = member.id.ToString(), ["otherMembers"] = others }));
            foreach (Member other in members)
                Send(other, "ENTERED", 0, Json(new JsonObject { ["memberId"] = member.id.ToString() }));
            members.Add(member);
            member.room = room;
            return true;
        case "BCAST":
            if (member.room != null)
            {
                foreach (Member other in rooms[member.room].Where(m => m != member))
                    Send(other, "BCAST", member.id, payload);
            }
            return true;
        default:
            Console.Error.WriteLine("Room server: member " + member.id + ": unknown message " + type);
            return true;
        }
    }

    void Leave(Member member)
    {
        if (member.room == null)
            return;
        List<Member> members = rooms[member.room];
        members.Remove(member);
        if (members.Count == 0)
            rooms.Remove(member.room);
        foreach (Member other in members)
            Send(other, "EXITED", 0, Json(new JsonObject { ["memberId"] = member.id.ToString() }));
        member.room = null;
    }

    static void Send(Member to, string type, int sender, byte[] payload)
    {
        byte[] header = Encoding.UTF8.GetBytes(type + " " + payload.Length + " " + sender + "\n");
        try
        {
            to.stream.Write(header.Concat(payload).ToArray());
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
            // The member's own connection notices the drop and leaves.
        }
    }

    static byte[] Json(JsonNode json)
    {
        return Encoding.UTF8.GetBytes(json.ToJsonString());
    }

    // A line without its "\n", or null at the end of the stream.
    static string ReadLine(Stream stream)
    {
        var line = new List<byte>();
        for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
        {
            if (b == -1)
                return null;
            line.Add((byte)b);
        }
        return Encoding.UTF8.GetString(line.ToArray());
    }
}
