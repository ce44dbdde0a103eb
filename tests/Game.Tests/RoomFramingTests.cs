/*
 * Plays the room server's side of a loopback TCP connection to check RoomServerClient's framing.
 * Each frame is a text header "TYPE length" (the peer's frames add a sender) ending in a newline,
 * then length bytes of UTF-8 payload; ReadFrame parses what the client sends and Frame builds what
 * the peer sends. The test reads HELLO, sends WELCOME in two writes, then two BCAST frames in one
 * write with its last four bytes held back. The broadcasts then go through a RoomRpc by hand, and
 * a send through the rpc is read back as a frame.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ralbevel;
using Xunit;

namespace Game.Tests
{
    // RoomServerClient's frames against a scripted peer that writes them in awkward pieces.
    public class RoomFramingTests : IDisposable
    {
        [Serializable]
        public class Move { public string word; public int score; }

        /// <summary>
        /// Port 0 lets the system pick a free port, read back from LocalEndpoint in the test.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public RoomFramingTests()
        {
            EngineLoop.Start();
            _ = CoroutineRunner.instance;
            listener.Start();
        }

        public void Dispose() { listener.Stop(); }

        // Reads one frame on another thread while the loop runs the client's sends.
        private static string NextFrame(NetworkStream stream)
        {
            // The blocking read runs on a pool thread while the engine loop runs frames, so the
            // client's sends can go out.
            var frame = System.Threading.Tasks.Task.Run(() => ReadFrame(stream));
            EngineLoop.Until(() => frame.IsCompleted);
            return frame.Result;
        }

        private static string ReadFrame(NetworkStream stream)
        {
            var header = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != '\n') header.Append((char)b);
            // The second header field is the payload length in bytes.
            int length = int.Parse(header.ToString().Split(' ')[1]);
            var payload = new byte[length];
            // Read may return fewer bytes than asked, so it loops until the payload is full.
            for (int read = 0; read < length; ) read += stream.Read(payload, read, length - read);
            return header + "\n" + Encoding.UTF8.GetString(payload);
        }

        private static byte[] Frame(string type, int sender, string payload)
        {
            byte[] body = Encoding.UTF8.GetBytes(payload);
            // The length is the UTF-8 byte count of the payload, which can differ from its
            // character count.
            return Combine(Encoding.UTF8.GetBytes(type + " " + body.Length + " " + sender + "\n"), body);
        }

        private static byte[] Combine(params byte[][] parts)
        {
            var all = new List<byte>();
            foreach (byte[] part in parts) all.AddRange(part);
            return all.ToArray();
        }

        [Fact]
        public void FramesSplitOrJoinedAreReadWhole()
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new RoomServerClient("127.0.0.1", port, "room-1");
            var welcomes = new List<RoomServerClient.Messages.Welcome>();
            var broadcasts = new List<RoomServerClient.Messages.Broadcast>();
            client.onJoinedRoom += welcomes.Add;
            client.onReceivedBroadcast += broadcasts.Add;

            var accept = listener.AcceptTcpClientAsync();
            EngineLoop.Until(() => accept.IsCompleted);
            NetworkStream peer = accept.Result.GetStream();
            // 17 is the byte length of {"room":"room-1"}.
            Assert.Equal("HELLO 17\n{\"room\":\"room-1\"}", NextFrame(peer));

            byte[] welcome = Frame("WELCOME", 0, "{\"memberId\":\"2\",\"otherMembers\":[\"1\"]}");
            // Five bytes end inside the header, so three frames and an Update still give no
            // welcome.
            peer.Write(welcome, 0, 5);
            EngineLoop.Frames(3);
            client.Update();
            Assert.Empty(welcomes);
            peer.Write(welcome, 5, welcome.Length - 5);
            EngineLoop.Until(() => { client.Update(); return welcomes.Count == 1; });
            Assert.Equal("2", welcomes[0].memberId);
            Assert.Equal(new[] { "1" }, welcomes[0].otherMembers);

            byte[] two = Combine(Frame("BCAST", 1, "move\n{\"word\":\"cat\",\"score\":300}"), Frame("BCAST", 1, "move\n{\"word\":\"dog\",\"score\":600}"));
            // All but the last four bytes: the first frame is whole, the second is cut short, so
            // exactly one broadcast arrives.
            peer.Write(two, 0, two.Length - 4);
            EngineLoop.Until(() => { client.Update(); return broadcasts.Count == 1; });
            peer.Write(two, two.Length - 4, 4);
            EngineLoop.Until(() => { client.Update(); return broadcasts.Count == 2; });
            Assert.All(broadcasts, b => Assert.Equal(1, b.sender));

            // What RoomStateTracker does with a broadcast: the name line picks the rpc.
            var rpc = new RoomRpc<Move>("move");
            var moves = new List<Move>();
            rpc.AttachListener(moves.Add);
            foreach (var b in broadcasts)
            {
                string text = Encoding.UTF8.GetString(b.payload);
                Assert.StartsWith("move\n", text);
                // Substring(5) drops the "move\n" name line.
                rpc.Receive(b.sender, text.Substring(5));
            }
            EngineLoop.Until(() => moves.Count == 2);
            Assert.Equal(new[] { "cat", "dog" }, moves.ConvertAll(m => m.word));
            Assert.Equal(600, moves[1].score);

            rpc.SetClient(client);
            rpc.Send(new Move { word = "bird", score = 900 });
            // 32 is "move\n" (5 bytes) plus {"word":"bird","score":900} (27 bytes); the client's
            // frame carries no sender.
            Assert.Equal("BCAST 32\nmove\n{\"word\":\"bird\",\"score\":900}", NextFrame(peer));
        }
    }
}
