/*
 * Defines the push message types and a receiver that stores no state. AddListener and
 * RemoveListener have empty bodies, so this class delivers no Message to anyone.
 */
using UnityEngine;
using System;
using Ralbevel;

public partial class FirebaseReceiver
{
    // A message that the push service delivers to the listeners.
    public abstract class Message
    {
    }

    public class MultiplayerInvite : Message
    {
        public ulong senderPublicId;
        public MultiplayerVersion senderMultiplayerVersion;
        public bool appWasOpenedThroughNotification;
    }

    public class AcceptedMultiplayerInvite : Message
    {
        public ulong senderPublicId;
    }

    public class RejectedMultiplayerInvite : Message
    {
        public ulong senderPublicId;
    }

    private static CoroutineTask<FirebaseReceiver> _instance;

    public static CoroutineTask<FirebaseReceiver> instance
    {
        get
        {
            EnsureInitialized();
            return _instance;
        }
    }

    public void AddListener(Action<Message> listener)
    {
    }

    public void RemoveListener(Action<Message> listener)
    {
    }

    /// <summary>
    /// Each call replaces _instance with a new, already completed task and sets Player.deviceToken
    /// to empty. Because the instance getter calls this, every read does the same.
    /// </summary>
    public static void EnsureInitialized()
    {
        _instance = CoroutineTask.FromResult<FirebaseReceiver>(new FirebaseReceiver());
        Player.deviceToken = String.Empty;
    }
}
