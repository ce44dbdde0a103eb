using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using Ralbevel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The server stand-in through the game's own clients, with the setting dev-backend-server=Local.
    [Collection("Server")]
    public class ServerTests
    {
        public ServerTests()
        {
            EngineLoop.Start();
            PlayerPrefs.SetString(Constants.PrefKeys.devBackend, "Local");
            // Created on the main thread before the room clients hand work over to it.
            _ = CoroutineRunner.instance;
        }

        private static T Finish<T>(CoroutineTask<T> task)
        {
            EngineLoop.Until(() => task.hasCompleted);
            return task.GetValueAssumingReady();
        }

        private static void Finish(CoroutineTask task)
        {
            EngineLoop.Until(() => task.hasCompleted);
            Assert.True(task.hasSucceeded, "" + (task.hasFailed ? task.GetExceptionAssumingFailed() : null));
        }

        [Fact]
        public void LobbyPlayersWithinRangeFindEachOther()
        {
            string universe = Guid.NewGuid().ToString("N");
            LobbyClient lobby = LobbyClient.instance;
            Finish(lobby.AnnouncePresence(universe, "11", LobbyClient.PlayerStatus.Matchmaking, 1500, "en"));
            Finish(lobby.AnnouncePresence(universe, "12", LobbyClient.PlayerStatus.Matchmaking, 1540, "en"));
            Assert.Null(Finish(lobby.FindSkillBasedMatch(universe, "11", 25, new string[0])));
            Assert.Equal("12", Finish(lobby.FindSkillBasedMatch(universe, "11", 50, new string[0])));
            Assert.Equal("11", Finish(lobby.FindSkillBasedMatch(universe, "12", 25, new string[0])));
            Assert.Null(Finish(lobby.FindSkillBasedMatch(universe, "13", 1000, new string[0])));
            Finish(lobby.Leave(universe, "11"));
            Finish(lobby.Leave(universe, "12"));
        }

        [Fact]
        public void LobbyPlayerBlacklistedByTheOtherIsNotFound()
        {
            string universe = Guid.NewGuid().ToString("N");
            LobbyClient lobby = LobbyClient.instance;
            Finish(lobby.AnnouncePresence(universe, "21", LobbyClient.PlayerStatus.Matchmaking, 1500, "en"));
            Finish(lobby.AnnouncePresence(universe, "22", LobbyClient.PlayerStatus.Matchmaking, 1500, "en"));
            Assert.Null(Finish(lobby.FindSkillBasedMatch(universe, "21", 100, new[] { "22" })));
            Assert.Null(Finish(lobby.FindSkillBasedMatch(universe, "22", 100, new string[0])));
        }

        private class RoomMember
        {
            public readonly RoomServerClient client;
            public RoomServerClient.Messages.Welcome welcome;
            public readonly List<string> entered = new List<string>();
            public readonly List<string> exited = new List<string>();
            public readonly List<RoomServerClient.Messages.Broadcast> broadcasts = new List<RoomServerClient.Messages.Broadcast>();

            public RoomMember(string room)
            {
                client = new RoomServerClient(Constants.roomServerHost, Constants.roomServerPort, room);
                client.onJoinedRoom += message => welcome = message;
                client.onOtherPlayerJoinedRoom += message => entered.Add(message.memberId);
                client.onOtherPlayerLeftRoom += message => exited.Add(message.memberId);
                client.onReceivedBroadcast += broadcasts.Add;
            }
        }

        private static void Until(Func<bool> condition, params RoomMember[] members)
        {
            EngineLoop.Until(() =>
            {
                foreach (RoomMember member in members) member.client.Update();
                return condition();
            });
        }

        [Fact]
        public void RoomMembersExchangeABroadcastAndSeeTheOtherLeave()
        {
            string room = Guid.NewGuid().ToString("N");
            var a = new RoomMember(room);
            Until(() => a.welcome != null, a);
            Assert.Empty(a.welcome.otherMembers);
            var b = new RoomMember(room);
            Until(() => b.welcome != null && a.entered.Count == 1, a, b);
            Assert.Equal(new[] { a.welcome.memberId }, b.welcome.otherMembers);
            Assert.Equal(b.welcome.memberId, a.entered[0]);

            byte[] payload = Encoding.UTF8.GetBytes("WordMade\n{\"word\":\"kala\"}");
            b.client.Broadcast(payload);
            Until(() => a.broadcasts.Count == 1, a, b);
            Assert.Equal(int.Parse(b.welcome.memberId), a.broadcasts[0].sender);
            Assert.Equal(payload, a.broadcasts[0].payload);

            b.client.Close();
            Until(() => a.exited.Count == 1 && b.client.hasDisconnected, a, b);
            Assert.Equal(b.welcome.memberId, a.exited[0]);
            Assert.Empty(b.broadcasts);
            a.client.Close();
        }

        [Fact]
        public void ThirdMemberGetsRoomFullAndADroppedMemberLeaves()
        {
            string room = Guid.NewGuid().ToString("N");
            var warnings = new List<string>();
            Application.LogCallback onLog = (text, trace, type) => { if (type == LogType.Warning) warnings.Add(text); };
            Application.logMessageReceived += onLog;
            try
            {
                var a = new RoomMember(room);
                Until(() => a.welcome != null, a);
                // The second member speaks the protocol itself, so that it can drop the connection.
                var dropped = new TcpClient("localhost", Constants.roomServerPort);
                byte[] hello = Encoding.UTF8.GetBytes("{\"room\":\"" + room + "\"}");
                dropped.GetStream().Write(Encoding.UTF8.GetBytes("HELLO " + hello.Length + "\n"));
                dropped.GetStream().Write(hello);
                Until(() => a.entered.Count == 1, a);

                var c = new RoomMember(room);
                Until(() => warnings.Contains("Room server room full"), a, c);
                Assert.Null(c.welcome);

                dropped.Close();
                Until(() => a.exited.Count == 1, a);
                Assert.Equal(a.entered[0], a.exited[0]);
                var d = new RoomMember(room);
                Until(() => d.welcome != null, a, d);
                Assert.Equal(new[] { a.welcome.memberId }, d.welcome.otherMembers);
                a.client.Close();
                d.client.Close();
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }
    }
}
