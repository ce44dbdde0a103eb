/*
 * Manages one TCP connection to a room server. The constructor starts an asynchronous connect,
 * then queues a HELLO naming the room. Every outgoing message goes through EnqueueSend, which
 * chains its write onto currentSendTask, so writes run one after another and only after the
 * connect. Update reads incoming bytes on the main thread without blocking.
 * NonblockingMessageReader splits those bytes into framed messages, and HandleIncomingMessage
 * raises an event for each one. Disconnect tears down the socket once and raises onDisconnected.
 */
using System;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/* Async connection to a RoomServer
 *
 * This allows messages to be sent and received from all other members
 * of the same room between Unity frames.
 *
 * Connect to a server with new RoomServerClient(host, port, room).
 *
 * Listen for incoming messages with the event handlers onJoinedRoom,
 * onOtherPlayerJoinedRoom, etc.  There are no APIs to *send* messages
 * directly with this class; those are handled by RoomRpc<T>.
 *
 * Call Update() once per frame to process incoming data.
 *
 * When finished, call Close().  You may watch for the onDisconnected
 * event, which will be invoked even if the server does not respond
 * to our Close() message promptly.
 */
public class RoomServerClient {
    /// <summary>
    /// Used as both the send and the receive timeout on the socket, in milliseconds.
    /// </summary>
    private const int readWriteTimeoutMillis = 5000;

    private TcpClient tcpClient;
    private NetworkStream tcpStream;
    private NonblockingMessageReader messageReader;
    private bool hasConnected;

    /// <summary>
    /// The tail of the send chain. Each new write waits for this task before it starts.
    /// </summary>
    private Ralbevel.CoroutineTask currentSendTask;

    public RoomServerClient(string host, int port, string room) {
        currentSendTask = Ralbevel.CoroutineTask.Successful();
        this.tcpClient = new TcpClient();
        tcpClient.NoDelay = true;
        tcpClient.SendTimeout = readWriteTimeoutMillis;
        tcpClient.ReceiveTimeout = readWriteTimeoutMillis;

        // The stream and the reader exist only after this continuation runs, which is why Update
        // does nothing until hasConnected is set.
        currentSendTask = AsyncToTask(
            callback => tcpClient.BeginConnect(host, port, callback, null),
            tcpClient.EndConnect)
            .AndThen(delegate {
                tcpStream = tcpClient.GetStream();
                hasConnected = true;

                messageReader = new NonblockingMessageReader(tcpStream);

                // HELLO is queued only once the stream exists, because EnqueueSend writes to
                // tcpStream.
                EnqueueSendJson("HELLO", new Messages.Hello {
                    room = room
                });
            });

    }

    public bool hasDisconnected { get; private set; }

    /// <summary>
    /// Each event starts with an empty delegate, so it can be invoked without a null check even
    /// when nobody has subscribed.
    /// </summary>
    public event Action<Messages.Welcome> onJoinedRoom =
        delegate { };
    public event Action<Messages.Entered> onOtherPlayerJoinedRoom =
        delegate { };
    public event Action<Messages.Exited> onOtherPlayerLeftRoom =
        delegate { };
    public event Action<Messages.Broadcast> onReceivedBroadcast =
        delegate { };
    public event Action onDisconnected =
        delegate { };

    public void Close() {
        if( !hasDisconnected ) {
            // A failed BYE write is logged by Catch and Disconnect then runs, so the socket is
            // closed even if the server never responds.
            EnqueueSend("BYE", new byte[]{})
                .Catch((Exception e) => Debug.LogException(e))
                .AndThen(Disconnect)
                .LogAndRethrowException("disconnecting");
        }
    }

    private void Disconnect() {
        // Makes repeated calls harmless, since Close, Update and an end of stream can all reach
        // this method.
        if( hasDisconnected ) { return; }
        Debug.Log("RoomServerClient disconnecting");
        hasDisconnected = true;
        // The inner catch logs a failed stream dispose so that the client socket is still closed.
        // The finally block clears the fields and raises onDisconnected even if Close throws.
        try {
            try {
                tcpStream.Dispose();
            } catch( Exception e ) {
                Debug.LogException(e);
            }
            tcpClient.Close();
        } finally {
            tcpStream = null;
            tcpClient = null;
            messageReader = null;
            onDisconnected();
        }
    }

    public void Update() {
        // Until the connect continuation runs, tcpStream and messageReader are unset, so nothing
        // is read.
        if( !hasConnected || hasDisconnected ) { return; }
        if( !tcpClient.Connected ) {
            Disconnect();
            return;
        }

        try {
            try {
                // Handles every complete message that is available this frame, and stops as soon
                // as the reader reports none.
                while( true ) {
                    ReceivedMessage? msgOpt = messageReader.ReadNonblockingly();
                    if( msgOpt != null ) {
                        HandleIncomingMessage(msgOpt.Value);
                    } else {
                        break;
                    }
                }
            }
            catch( System.IO.EndOfStreamException ) {
                // The reader throws this when a read returns 0 bytes, which means the server
                // closed the connection.
                Disconnect();
            }
        }
        catch( Exception e ) {
            // Other errors, such as a malformed header or an unparsable number, are logged and not
            // rethrown.
            Debug.LogException(e);
        }
    }

    private void HandleIncomingMessage(ReceivedMessage msg) {
        switch( msg.msgType ) {
        case "BCAST":
            // Broadcast payloads are passed on as raw bytes, together with the sender id from the
            // header. The other handled types carry JSON.
            onReceivedBroadcast(new Messages.Broadcast {
                payload = msg.payload,
                sender = msg.sender
            });
            break;
        case "WELCOME":
            onJoinedRoom(msg.ParseJson<Messages.Welcome>());
            break;
        // A full room is only logged; no event is raised for it.
        case "ROOM_FULL":
            Debug.LogWarning("Room server room full");
            break;
        case "ENTERED":
            onOtherPlayerJoinedRoom(msg.ParseJson<Messages.Entered>());
            break;
        case "EXITED":
            onOtherPlayerLeftRoom(msg.ParseJson<Messages.Exited>());
            break;
        default:
            Debug.LogWarning("Unknown message type from room server: " + msg.msgType);
            break;
        }
    }

    public void Broadcast(byte[] bytes) {
        // The send is queued without waiting, and any failure is logged with this context.
        EnqueueSend("BCAST", bytes)
            .LogAndRethrowException("sending to room server");
    }

    private Ralbevel.CoroutineTask EnqueueSendJson(string msgType, object obj) {
        byte[] payload = StringUtils.utf8WithoutBom.GetBytes(JsonUtility.ToJson(obj));
        return EnqueueSend(msgType, payload);
    }

    private Ralbevel.CoroutineTask EnqueueSend(string msgType, byte[] payload) {
        // Frames each message as "<type> <payload length>\n" followed by the payload, so an empty
        // BYE becomes "BYE 0\n". The length counts payload bytes, not characters.
        byte[] header = StringUtils.utf8WithoutBom.GetBytes(msgType + " " + payload.Length + "\n");
        byte[] combined = new byte[header.Length + payload.Length];
        Array.Copy(header, 0, combined, 0, header.Length);
        Array.Copy(payload, 0, combined, header.Length, payload.Length);

        // The write is chained after the current tail and becomes the new tail, which keeps writes
        // in the order they were called.
        currentSendTask = currentSendTask.AndThenAsync(() =>
            AsyncToTask(
                callback => tcpStream.BeginWrite(combined, 0, combined.Length, callback, null),
                result => tcpStream.EndWrite(result)
                )
        );

        // Returned so the caller can attach handlers to this particular write.
        return currentSendTask;
    }

    /// <summary>
    /// Adapts a Begin/End pair to a CoroutineTask. The End call and the completion of the promise
    /// run on the main thread through CoroutineRunner. If start itself throws, a failed task is
    /// returned at once.
    /// </summary>
    private Ralbevel.CoroutineTask AsyncToTask(Action<AsyncCallback> start, Action<IAsyncResult> end) {
        try {
            Ralbevel.Promise promise = new Ralbevel.Promise();

            start(result => {
                // This will run in a separate thread created by the Begin* call, so we need
                // to enqueue the continuation onto the main thread for the game.
                Ralbevel.CoroutineRunner.instance.EnqueueFromOtherThread(() => {
                    // An exception from End, such as a refused connection or a failed write, fails
                    // the promise instead of fulfilling it.
                    try {
                        end(result);
                    } catch( Exception e ) {
                        promise.Fail(e);
                        return;
                    }

                    promise.Fulfill();
                });
            });
            
            return promise.task;
        } catch( Exception e ) {
            return Ralbevel.CoroutineTask.FromException(e);
        }
    }

    /// <summary>
    /// The serializable classes are the JSON shapes for HELLO, WELCOME, ENTERED and EXITED.
    /// Broadcast is filled directly from a BCAST frame.
    /// </summary>
    public static class Messages {
        [Serializable]
        public class Hello {
            [SerializeField] public string room;
        }

        [Serializable]
        public class Welcome {
            [SerializeField] public string memberId;
            [SerializeField] public string[] otherMembers;
        }

        [Serializable]
        public class Entered {
            [SerializeField] public string memberId;
        }

        [Serializable]
        public class Exited {
            [SerializeField] public string memberId;
        }

        public class Broadcast {
            public int sender;
            public byte[] payload;
        }
    }

    /// <summary>
    /// One complete incoming frame: its type and sender from the header, plus its payload bytes
    /// copied out of the buffer.
    /// </summary>
    private struct ReceivedMessage {
        public string msgType;
        public int sender;
        public byte[] payload;

        public T ParseJson<T>() {
            string jsonStr = StringUtils.utf8WithoutBom.GetString(this.payload);
            return JsonUtility.FromJson<T>(jsonStr);
        }
    }

    /// <summary>
    /// Reassembles framed messages from a stream that may deliver part of a frame, or several
    /// frames, in a single read.
    /// </summary>
    private class NonblockingMessageReader {
        private NetworkStream stream;
        /// <summary>
        /// Set once the header line of the message at the front of msgBuf has been parsed, and null
        /// while that line is still incomplete.
        /// </summary>
        private Header? header;
        private ByteList msgBuf = new ByteList();

        public NonblockingMessageReader(NetworkStream stream) {
            this.stream = stream;
        }

        public ReceivedMessage? ReadNonblockingly() {
            // An earlier read may already hold a whole message, so buffered data is tried first,
            // before the socket is touched.
            ReceivedMessage? result = TryFinishReceivingMessage();
            if( result != null ) {
                return result;
            }

            // Checking DataAvailable first keeps the Read below from blocking the frame.
            if( !stream.DataAvailable ) {
                return null;
            }

            int numRead = msgBuf.ReadFrom(stream);
            // A zero-byte read means the remote side has closed, so it is reported as end of
            // stream.
            if( numRead == 0 ) {
                throw new System.IO.EndOfStreamException();
            }
            if( header == null ) {
                // Only the newly read bytes are searched for the newline, because earlier bytes
                // were already scanned without finding one.
                header = TryParseHeader(msgBuf.Count - numRead);
            }
            return TryFinishReceivingMessage();
        }

        private Header? TryParseHeader(int msgBufStart) {
            int newlineIndex = msgBuf.IndexOf((byte)'\n', msgBufStart);
            if( newlineIndex != -1 ) {
                // The header length includes the newline, which is why 1 is added to its index.
                return ParseHeader(1 + newlineIndex);
            } else {
                return null;
            }
        }

        private struct Header {
            public string msgType;
            public int headerLength;
            public int payloadLength;
            public int sender;
        }

        /// <summary>
        /// Incoming headers carry a sender field that outgoing headers lack. For example, "BCAST 12
        /// 3\n" has headerLength 11 and spaces at 5 and 8, giving type "BCAST", size "12" and
        /// sender "3", whose length is 11 - 9 - 1.
        /// </summary>
        private Header ParseHeader(int headerLength) {
            // Parse header in "<type> <payload length> <sender>\n" format

            string headerStr = this.msgBuf.GetString(StringUtils.utf8WithoutBom, 0, headerLength);
            int firstSpace = headerStr.IndexOf(' ');
            if( firstSpace == -1 ) { throw new Exception("Bad header"); }
            int secondSpace = headerStr.IndexOf(' ', firstSpace+1);
            if( secondSpace == -1 ) { throw new Exception("Bad header"); }
            // A header missing either space or the trailing newline is rejected with an exception,
            // which Update logs.
            if( headerStr.Length == 0 || headerStr[headerStr.Length-1] != '\n' ) { throw new Exception("Bad header"); }

            int typeStart = 0;
            int typeLength = firstSpace - typeStart;

            int sizeStart = firstSpace + 1;
            int sizeLength = secondSpace - sizeStart;

            int senderStart = secondSpace + 1;
            int senderLength = headerStr.Length - senderStart - 1; // -1 for '\n'

            string msgType = headerStr.Substring(typeStart, typeLength);
            string sizeStr = headerStr.Substring(sizeStart, sizeLength);
            string senderStr = headerStr.Substring(senderStart, senderLength);

            int payloadLength = int.Parse(sizeStr);
            // Bounding the length keeps headerLength + payloadLength from overflowing int in
            // TryFinishReceivingMessage. A non-numeric size or sender makes int.Parse throw.
            if( payloadLength < 0 || payloadLength > int.MaxValue - headerLength ) { throw new Exception("Bad header"); }

            return new Header {
                headerLength = headerLength,
                msgType = msgType,
                payloadLength = payloadLength,
                sender = int.Parse(senderStr)
            };
        }

        private ReceivedMessage? TryFinishReceivingMessage() {
            // Waits until the whole header and payload are buffered; for the example header that
            // is 11 + 12 = 23 bytes.
            if( header != null && msgBuf.Count >= header.Value.headerLength + header.Value.payloadLength ) {
                return FinishReceivingMessage();
            } else {
                return null;
            }
        }

        private ReceivedMessage FinishReceivingMessage() {
            Header hdr = header.Value;
            var result = new ReceivedMessage {
                msgType = hdr.msgType,
                sender = hdr.sender,
                payload = msgBuf.Slice(hdr.headerLength, hdr.payloadLength)
            };
            // Bytes after this message stay in the buffer and are moved to the front.
            msgBuf.RemoveFromStart(hdr.headerLength + hdr.payloadLength);

            // Start a new message
            this.header = null;
            // Parses the next header from the leftover bytes right away, so a message that arrived
            // together with this one can be completed without another read.
            this.header = TryParseHeader(0);

            return result;
        }
    }

    /// <summary>
    /// A growable byte buffer that holds unconsumed stream data, starting at index 0.
    /// </summary>
    private class ByteList {
        private byte[] bytes;
        private int capacity;
        private int length;

        public ByteList() {
            capacity = 4096;
            bytes = new byte[capacity];
        }

        private int roomLeft => capacity - length;

        public int Count => length;

        /// <summary>
        /// Grows the array when fewer than minCapacityForRead bytes are free. From an empty buffer
        /// of 4096, the new capacity is max(8192 - 4096, 6144) = 6144. The read then fills at most
        /// the free space and returns the number of bytes read.
        /// </summary>
        public int ReadFrom(System.IO.Stream stream, int minCapacityForRead = 8192) {
            if( roomLeft < minCapacityForRead ) {
                this.Realloc(Math.Max(minCapacityForRead - roomLeft, (int)(capacity * 1.5)));
            }

            int numRead = stream.Read(bytes, length, roomLeft);
            length += numRead;
            
            return numRead;
        }

        public string GetString(System.Text.Encoding encoding, int start, int count) {
            return encoding.GetString(bytes, start, count);
        }

        /// <summary>
        /// Copies a range out so the payload stays valid after the buffer is shifted or refilled.
        /// </summary>
        public byte[] Slice(int start, int count) {
            byte[] result = new byte[count];
            Array.Copy(bytes, start, result, 0, count);
            return result;
        }

        /// <summary>
        /// Shifts the remaining bytes to the front, relying on Array.Copy to handle the overlapping
        /// ranges. count must not exceed Count.
        /// </summary>
        public void RemoveFromStart(int count) {
            Array.Copy(bytes, count, bytes, 0, length - count);
            length -= count;
        }

        /// <summary>
        /// Scans only the filled part of the buffer, from start up to Count.
        /// </summary>
        public int IndexOf(byte b, int start) {
            for( int i = start; i < length; i++ ) {
                if( bytes[i] == b ) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Only ever grows the array, and copies the existing bytes up to length into the new one.
        /// </summary>
        private void Realloc(int newCapacity) {
            if( newCapacity > capacity ) {
                byte[] newBytes = new byte[newCapacity];
                Array.Copy(bytes, newBytes, length);
                bytes = newBytes;
                capacity = newCapacity;
            }
        }
    }
}
