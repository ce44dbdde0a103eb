// A named remote procedure call of a room, as RoomStateTracker holds them.
public interface IRoomRpc {
    void SetClient(RoomServerClient client);
    void Receive(int sender, string json);
    void ClearHeldMessages();
}
