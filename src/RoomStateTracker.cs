/*
 * Tracks this client's place in a two-player room on a room server and routes incoming messages to
 * named RPC handlers. JoinRoom drops any old connection, opens a new client and returns a task
 * that completes on the server's welcome or fails if the connection ends first. Update polls the
 * client, whose callbacks update the room state and raise the public events. Rpcs registers each
 * message kind by name in a shared dictionary, and every registered RPC is handed the client once
 * both players are present.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Ralbevel;

#pragma warning disable 649

public class RoomStateTracker : MonoBehaviour
{
    /// <summary>
    /// Each event starts with an empty delegate so it can be raised with no subscribers.
    /// </summary>
    public event Action onBothPlayersInRoom = delegate {};
    public event Action onOtherPlayerLeft = delegate {};
    public event Action onConnectionLostAbruptly = delegate {};

    public Rpcs rpcs { get; private set; }

    public bool isInRoom { get; private set; }
    public int ourRoomMemberId { get; private set; }
    public bool bothPlayersInRoom { get; private set; }
    public bool weWereFirstInTheRoom { get; private set; }

    private RoomServerClient clientOrNull = null;
    private Dictionary<string, IRoomRpc> rpcDict = new Dictionary<string, IRoomRpc>();

    private Promise pendingJoinRoomPromise = null;

    private void Awake()
    {
        rpcs = new Rpcs(this);
    }

    public CoroutineTask JoinRoom(string roomName)
    {
        Disconnect();

        clientOrNull = new RoomServerClient(Constants.roomServerHost, Constants.roomServerPort, roomName);
        clientOrNull.onDisconnected += OnUnexpectedDisconnect;
        clientOrNull.onJoinedRoom += OnJoinedRoom;
        clientOrNull.onOtherPlayerJoinedRoom += OnOtherPlayerJoinedRoom;
        clientOrNull.onOtherPlayerLeftRoom += OnOtherPlayerLeftRoom;
        clientOrNull.onReceivedBroadcast += OnReceivedBroadcast;

        // Fulfilled by OnJoinedRoom, or failed by ClearState if the connection ends or is replaced
        // first.
        pendingJoinRoomPromise = new Promise();
        return pendingJoinRoomPromise.task;
    }

    void Update()
    {
        if (clientOrNull != null)
        {
            clientOrNull.Update();
        }
    }

    private void OnUnexpectedDisconnect()
    {
        ClearState();
        onConnectionLostAbruptly();
    }

    private void OnJoinedRoom(RoomServerClient.Messages.Welcome msg)
    {
        Debug.Log("RoomStateTracker joined room");
        isInRoom = true;
        // int.Parse throws on a non-numeric id, before any later step here runs.
        ourRoomMemberId = int.Parse(msg.memberId);
        if (msg.otherMembers.Length == 0)
        {
            weWereFirstInTheRoom = true;
        }
        else // other player is already here
        {
            SetStateForBothPlayersInRoom();
        }

        // The promise is settled before onBothPlayersInRoom fires, and an exception while
        // fulfilling it is only logged so that event is still raised.
        try
        {
            if (pendingJoinRoomPromise != null)
            {
                pendingJoinRoomPromise.Fulfill();
                pendingJoinRoomPromise = null;
            }
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }

        if (!weWereFirstInTheRoom)
        {
            onBothPlayersInRoom();
        }
    }

    private void OnOtherPlayerJoinedRoom(RoomServerClient.Messages.Entered msg)
    {
        Debug.Log("RoomStateTracker saw other player join the room");

        SetStateForBothPlayersInRoom();
        onBothPlayersInRoom();
    }

    private void SetStateForBothPlayersInRoom()
    {
        // Reached from the welcome when the other player is already present or from the first
        // arrival notice; unsubscribing stops later arrival notices from running this again.
        clientOrNull.onOtherPlayerJoinedRoom -= OnOtherPlayerJoinedRoom;
        bothPlayersInRoom = true;
        
        foreach (var rpc in rpcDict.Values)
        {
            rpc.SetClient(clientOrNull);
        }
    }

    private void OnOtherPlayerLeftRoom(RoomServerClient.Messages.Exited _)
    {
        bothPlayersInRoom = false;
        onOtherPlayerLeft();
    }

    private void OnReceivedBroadcast(RoomServerClient.Messages.Broadcast msg)
    {
        // Broadcasts carrying our own member id as sender are ignored.
        if (msg.sender == ourRoomMemberId)
        {
            return;
        }

        // The payload is UTF-8 text: RPC name, newline, parameters; e.g. ScoreChanged, a newline,
        // then abc selects the ScoreChanged RPC with parameters abc. Only the first newline
        // splits, so parameters may contain more.
        var payloadString = StringUtils.utf8WithoutBom.GetString(msg.payload);
        int newlineIndex = payloadString.IndexOf('\n');
        if (newlineIndex == -1)
        {
            Debug.LogError("Received bad message from room server: no newline");
            return;
        }

        var rpcType = payloadString.Substring(0, newlineIndex);
        var rpcParams = payloadString.Substring(newlineIndex + 1);

        IRoomRpc rpc;
        if (!rpcDict.TryGetValue(rpcType, out rpc))
        {
            Debug.LogError("Received unknown RPC from room server: " + rpcType);
            return;
        }

        rpc.Receive(msg.sender, rpcParams);
    }

    public void Disconnect()
    {
        Debug.Log("RoomStateTracker disconnecting");
        if (clientOrNull != null)
        {
            // Detaching before Close keeps a deliberate close from running OnUnexpectedDisconnect
            // and raising onConnectionLostAbruptly.
            clientOrNull.onDisconnected -= OnUnexpectedDisconnect;
            clientOrNull.Close();
            clientOrNull = null;

            ClearState();
        }
    }

    private void ClearState()
    {
        isInRoom = false;
        ourRoomMemberId = 0;
        bothPlayersInRoom = false;
        weWereFirstInTheRoom = false;

        foreach (var rpc in rpcDict.Values)
        {
            rpc.ClearHeldMessages();
        }

        if (pendingJoinRoomPromise != null)
        {
            // A join still pending fails, so code awaiting JoinRoom's task learns the connection
            // ended.
            pendingJoinRoomPromise.Fail(new Exception("Disconnected before room joined"));
            pendingJoinRoomPromise = null;
        }
    }

    /// <summary>
    /// Typed handles for each message kind, created in Awake so every name is registered before
    /// JoinRoom.
    /// </summary>
    public class Rpcs
    {
        private readonly RoomStateTracker tracker;

        public readonly RoomRpc<Introduction> introduction;
        public readonly RoomRpc<LevelInfo> setLevel;
        public readonly RoomRpc<PlayerData> acceptGame;
        public readonly RoomRpc<BoardChanges> boardChanges;
        public readonly RoomRpc<WordMade> wordMade;
        public readonly RoomRpc<ScoreChanged> scoreChanged;
        public readonly RoomRpc<Unit> gameLost;
        public readonly RoomRpc<PlayerInfoAfterGame> afterGameInfo;
        public readonly RoomRpc<Unit> agreeToRematch;

        public Rpcs(RoomStateTracker tracker)
        {
            this.tracker = tracker;

            introduction = CreateRpc<Introduction>("Introduction");
            setLevel = CreateRpc<LevelInfo>("SetLevel");
            acceptGame = CreateRpc<PlayerData>("AcceptGame");
            boardChanges = CreateRpc<BoardChanges>("BoardChanges");
            wordMade = CreateRpc<WordMade>("WordMade");
            scoreChanged = CreateRpc<ScoreChanged>("ScoreChanged");
            gameLost = CreateRpc<Unit>("GameLost");
            afterGameInfo = CreateRpc<PlayerInfoAfterGame>("AfterGameInfo");
            agreeToRematch = CreateRpc<Unit>("AgreeToRematch");
        }

        /// <summary>
        /// The name is the key matched against the first line of incoming payloads; Dictionary.Add
        /// throws if a name is registered twice.
        /// </summary>
        private RoomRpc<T> CreateRpc<T>(string name)
        {
            var result = new RoomRpc<T>(name);
            tracker.rpcDict.Add(name, result);
            return result;
        }

        /* Used for temporary Communication of block changes */
        [Serializable]
        public struct BlockChange
        {
            [SerializeField] public bool isAddition;
            [SerializeField] public short x;
            [SerializeField] public short y;
        }
        [Serializable]
        public struct BoardChanges
        {
            [SerializeField] public BlockChange[] blockChanges;
        }
        [Serializable]
        public struct WordMade
        {
            [SerializeField] public string word;
        }
        [Serializable]
        public struct ScoreChanged
        {
            [SerializeField] public int newScore;
        }
        [Serializable]
        public struct PlayerInfoAfterGame
        {
            [SerializeField] public int score;
            [SerializeField] public int rank;
        }
        [Serializable]
        public struct Introduction
        {
            [SerializeField] public string name;
        }
        [Serializable]
        public struct LevelInfo
        {
            [SerializeField] public string levelData;
            [SerializeField] public string matchId;
        }
        [Serializable]
        public struct PlayerData
        {
            [SerializeField] public int rank;
        }
    }
}
