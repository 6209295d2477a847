// Stand-in for SocketIO for Unity's SocketIOComponent and SocketIOEvent, with its own framing: NOT the socket.io
// protocol. It talks over a plain WebSocket (System.Net.WebSockets.ClientWebSocket) to this machine only
// (127.0.0.1), one JSON text frame per message:
//   client to server: {"event": name, "data": {...}, "id": n}   (every emit carries an id)
//   server to client: {"event": name, "data": {...}}             (an event, to the handlers given to On)
//                     {"ack": n, "data": {...}}                  (the server's answer to emit n, to its ack callback)
// Start connects to `url` (as the component's autoConnect does); On handlers and ack callbacks run on the engine's
// main thread (UnityEngine.EngineHost.Post), in the order the frames came; socket.IsConnected is the WebSocket's own
// state. An emit waits for its answer as a request does: until the ack comes, the main-thread queue holds a turn for
// it, so whoever waits for an idle game waits for the server's answer to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace SocketIO
{
    public class SocketIOEvent
    {
        public string name;
        public JSONObject data;

        public SocketIOEvent(string name, JSONObject data = null)
        {
            this.name = name;
            this.data = data;
        }
    }

    // The type of SocketIOComponent.socket; only IsConnected is read.
    public class SocketState
    {
        internal ClientWebSocket ws;

        public bool IsConnected { get { var w = ws; return w != null && w.State == WebSocketState.Open; } }
    }

    public class SocketIOComponent : MonoBehaviour
    {
        // The chat server's address (ws:// or http://), as the scene gives it; only 127.0.0.1 is reached.
        public string url;
        public bool autoConnect = true;

        private readonly SocketState state = new SocketState();
        private readonly Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
        private readonly Dictionary<int, Action<JSONObject>> acks = new Dictionary<int, Action<JSONObject>>();
        private readonly object sendLock = new object();
        private Task sending = Task.CompletedTask;
        private CancellationTokenSource cancel;
        private int nextId;
        private int awaiting;                       // emits whose ack has not come yet

        public SocketState socket { get { return state; } }

        private void Start()
        {
            if (autoConnect) Connect();
        }

        private void OnDestroy()
        {
            Close();
        }

        public void Connect()
        {
            if (state.ws != null) return;
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url.Replace("http://", "ws://"), UriKind.Absolute, out uri) || uri.Host != "127.0.0.1")
            {
                Debug.LogWarning("SocketIO: no network here, only this machine (127.0.0.1) can be reached: " + url);
                return;
            }
            var ws = new ClientWebSocket();
            cancel = new CancellationTokenSource();
            state.ws = ws;
            Task.Run(() => Run(ws, uri, cancel.Token));
        }

        public void Close()
        {
            var ws = state.ws;
            if (ws == null) return;
            state.ws = null;
            cancel.Cancel();
            ws.Abort();
            ws.Dispose();
            lock (acks) acks.Clear();
            Interlocked.Exchange(ref awaiting, 0);
        }

        public void On(string ev, Action<SocketIOEvent> callback)
        {
            List<Action<SocketIOEvent>> list;
            if (!handlers.TryGetValue(ev, out list)) handlers[ev] = list = new List<Action<SocketIOEvent>>();
            list.Add(callback);
        }

        public void Emit(string ev, JSONObject data)
        {
            Emit(ev, data, null);
        }

        // Sent only while connected (as the socket drops what it cannot send); the ack callback gets the server's answer.
        public void Emit(string ev, JSONObject data, Action<JSONObject> action)
        {
            var ws = state.ws;
            if (ws == null || ws.State != WebSocketState.Open)
            {
                Debug.LogWarning("SocketIO: not connected, " + ev + " not sent");
                return;
            }
            int id = ++nextId;
            if (action != null) lock (acks) acks[id] = action;
            if (Interlocked.Increment(ref awaiting) == 1) EngineHost.Post(Awaiting);
            string frame = "{\"event\":" + JsonSerializer.Serialize(ev) + ",\"data\":" + (data == null ? "null" : data.Print()) + ",\"id\":" + id + "}";
            byte[] bytes = Encoding.UTF8.GetBytes(frame);
            lock (sendLock)
                sending = sending.ContinueWith(_ => ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
        }

        // one turn a frame in the main-thread queue while an emit waits for its answer
        private void Awaiting()
        {
            if (Volatile.Read(ref awaiting) > 0 && state.IsConnected) EngineHost.Post(Awaiting);
        }

        private async Task Run(ClientWebSocket ws, Uri uri, CancellationToken token)
        {
            try
            {
                await ws.ConnectAsync(uri, token);
                var buffer = new byte[8192];
                var message = new MemoryStream();
                while (true)
                {
                    WebSocketReceiveResult result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    Receive(ws, Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                }
            }
            catch (Exception e)
            {
                if (!token.IsCancellationRequested) EngineHost.Post(() => Debug.LogWarning("SocketIO: " + e.Message));
            }
            if (!token.IsCancellationRequested) Interlocked.Exchange(ref awaiting, 0);
        }

        // one frame from the server, handed to the main thread (and dropped there if the socket was closed meanwhile)
        private void Receive(ClientWebSocket ws, string text)
        {
            string name = null, data = "null";
            int ack = -1;
            using (JsonDocument doc = JsonDocument.Parse(text))
            {
                JsonElement root = doc.RootElement, value;
                if (root.TryGetProperty("event", out value)) name = value.GetString();
                if (root.TryGetProperty("ack", out value) && value.ValueKind == JsonValueKind.Number) ack = value.GetInt32();
                if (root.TryGetProperty("data", out value)) data = value.GetRawText();
            }
            if (name != null)
            {
                EngineHost.Post(() =>
                {
                    List<Action<SocketIOEvent>> list;
                    if (state.ws != ws || !handlers.TryGetValue(name, out list)) return;
                    foreach (Action<SocketIOEvent> handler in list.ToArray())
                        handler(new SocketIOEvent(name, new JSONObject(data)));
                });
            }
            if (ack >= 0)
            {
                EngineHost.Post(() =>
                {
                    Action<JSONObject> action;
                    if (state.ws != ws) return;
                    lock (acks)
                    {
                        if (acks.TryGetValue(ack, out action)) acks.Remove(ack);
                    }
                    if (Volatile.Read(ref awaiting) > 0) Interlocked.Decrement(ref awaiting);
                    if (action != null) action(new JSONObject(data));
                });
            }
        }
    }
}
