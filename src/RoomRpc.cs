/*
 * Carries one named message type over a RoomServerClient. Send serializes a payload to JSON, puts
 * the name and a newline in front, and broadcasts it to the room. Receive deserializes incoming
 * JSON and adds it to a queue. Queued messages wait until a listener is attached. They are then
 * delivered one per scheduled step, and each step schedules the next until the queue is empty or
 * the listener is gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/* Remote procedure calls to the same game instance on other clients
 * via a room on a RoomServer.
 */
public class RoomRpc<T> : IRoomRpc {
    public readonly string name;
    private RoomServerClient client;

    private Queue<T> messageQueue = new Queue<T>();
    private System.Action<T> listener;
    private Ralbevel.CoroutineTask processor = Ralbevel.CoroutineTask.Successful();

    public RoomRpc(string name) {
        this.name = name;
    }

    public void SetClient(RoomServerClient client) {
        this.client = client;
    }

    /* Called by RoomServerClient */
    public void Receive(int sender, string json) {
        T msg = JsonUtility.FromJson<T>(json);
        messageQueue.Enqueue(msg);
        MaybeStartProcessor();
    }

    public void AttachListener(System.Action<T> newListener) {
        // Replaces any current listener rather than adding another one, then delivers messages
        // that arrived while no listener was attached.
        listener = newListener;
        MaybeStartProcessor();
    }

    public void DetachListener(System.Action<T> listenerToDetach) {
        if( listener == null ) {
            Debug.LogError("Attempted to detach nonexistent listener from RoomRpc " + name);
            return;
        }
        if( listener != listenerToDetach ) {
            Debug.LogError("Attempted to detach wrong listener from RoomRpc " + name);
            return;
        }
        listener = null;
    }

    public void ClearHeldMessages() {
        messageQueue.Clear();
    }

    private void MaybeStartProcessor() {
        // processor starts as a completed task. The hasCompleted check keeps at most one delivery
        // pending at a time.
        if( listener != null && messageQueue.Count > 0 && processor.hasCompleted ) {
            processor = Ralbevel.CoroutineTask.ScheduleSyncFunction(delegate {
                // This is checked again because the listener may be detached, or the queue
                // cleared, between scheduling and running.
                if( listener != null && messageQueue.Count > 0 ) {
                    T msg = messageQueue.Dequeue();
                    listener(msg);
                }
            }).Catch((Exception e) => {
                Debug.LogError("RoomRpc listener threw exception: " + e);
            });

            processor.WhenSucceededOrFailed(MaybeStartProcessor);
        }
    }

    public void Send(T payload) {
        if( client != null && !client.hasDisconnected ) {
            string combined = this.name + "\n" + JsonUtility.ToJson(payload);
            client.Broadcast(StringUtils.utf8WithoutBom.GetBytes(combined));
        } else {
            // Sending with no client, or after a disconnect, throws to the caller instead of
            // silently dropping the message.
            throw new Exception("Connection unavailable");
        }
    }
}
