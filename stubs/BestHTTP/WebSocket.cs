// Stand-in for BestHTTP's WebSocket (namespace BestHTTP.WebSocket) over System.Net.WebSockets.ClientWebSocket, to
// this machine only (127.0.0.1, localhost). OnOpen, OnMessage (text frames), OnClosed and OnError run on the
// engine's main thread (UnityEngine.EngineHost.Post); Close always ends in OnClosed, and an error carries
// InternalRequest.Response with the handshake's status code (0 when no answer came).
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

    public class WebSocket
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly object sendLock = new object();
        private Task sending = Task.CompletedTask;
        private Task running;
        private volatile bool closing;
        private int finished;
        private bool ended;                        // main thread: OnClosed or OnError delivered

        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketClosedDelegate OnClosed;
        public OnWebSocketErrorDelegate OnError;

        public WebSocket(Uri uri)
        {
            InternalRequest = new HTTPRequest(uri, null);
            socket.Options.CollectHttpResponseDetails = true;
        }

        public bool IsOpen { get; private set; }
        public HTTPRequest InternalRequest { get; private set; }

        public void Open()
        {
            running = Task.Run(Run);
        }

        public void Send(string message)
        {
            if (socket.State != WebSocketState.Open) return;
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            lock (sendLock)
                sending = sending.ContinueWith(_ => socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
        }

        public void Close(UInt16 code, string message)
        {
            closing = true;
            Task.Run(async () =>
            {
                try
                {
                    if (socket.State == WebSocketState.Open)
                    {
                        await socket.CloseOutputAsync((WebSocketCloseStatus)code, message, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(5));
                        if (running != null) await Task.WhenAny(running, Task.Delay(2000));
                    }
                }
                catch (Exception) { }
                cancel.Cancel();
                Finish(() => { if (OnClosed != null) OnClosed(this, code, message); });
            });
        }

        // Raises the last event (OnClosed or OnError) once, after the messages already queued.
        private void Finish(Action raise)
        {
            if (Interlocked.Exchange(ref finished, 1) != 0) return;
            EngineHost.Post(() => { ended = true; IsOpen = false; raise(); });
        }

        private async Task Run()
        {
            Uri uri = InternalRequest.Uri;
            try
            {
                if (!uri.IsLoopback) throw new WebSocketException("No network here: only this machine (127.0.0.1) can be reached");
                await socket.ConnectAsync(uri, cancel.Token);
                InternalRequest.Response = new HTTPResponse((int)socket.HttpStatusCode, "Switching Protocols", new byte[0]);
                EngineHost.Post(() =>
                {
                    if (ended) return;
                    IsOpen = true;
                    if (OnOpen != null) OnOpen(this);
                });

                var buffer = new byte[8192];
                var message = new MemoryStream();
                while (true)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel.Token);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        ushort code = (ushort)(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
                        string reason = result.CloseStatusDescription;
                        if (socket.State == WebSocketState.CloseReceived)
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        Finish(() => { if (OnClosed != null) OnClosed(this, code, reason); });
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    // Only text messages reach a handler in this stub, and binary messages are
                    // dropped after they are read, unlike BestHTTP, which hands binary messages to
                    // an OnBinary event of its own.
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        string text = Encoding.UTF8.GetString(message.ToArray());
                        EngineHost.Post(() => { if (!ended && OnMessage != null) OnMessage(this, text); });
                    }
                    message.SetLength(0);
                }
            }
            catch (Exception e)
            {
                if (closing) return;
                if (InternalRequest.Response == null)
                    InternalRequest.Response = new HTTPResponse((int)socket.HttpStatusCode, e.Message, new byte[0]);
                Finish(() => { if (OnError != null) OnError(this, e); });
            }
        }
    }
}
