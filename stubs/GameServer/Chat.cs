// Stand-in for the game's chat server, at the address boracay hands out as chat_server_url (this server's own): a
// WebSocket with the framing of the client's socket stand-in (stubs/SocketIO/SocketIOComponent.cs), not socket.io.
// On connecting a client is asked for its session (require_auth); check_session with the player's session is answered
// authSuccess with the chat's history, any other require_auth; a client that sends anything else before its session
// checked out is asked again and its line dropped. A chat line of a checked client goes to every connected client
// under its speaker's nickname, and into the history. Every frame is answered with its ack. Nothing else is said: the notice and system channels stay silent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        class ChatClient
        {
            public WebSocket Socket;
            public bool Authenticated;
            public Task Sending = Task.CompletedTask;
        }

        readonly List<ChatClient> chatClients = new List<ChatClient>();

        /// <summary>The chat's lines so far, as authSuccess hands them on: {type: "chat", msg: {speaker, message}}.</summary>
        JsonArray ChatHistory
        {
            get
            {
                var history = State["chat"] as JsonArray;
                if (history == null) State["chat"] = history = new JsonArray();
                return history;
            }
        }

        async Task Chat(HttpListenerContext ctx)
        {
            var client = new ChatClient { Socket = (await ctx.AcceptWebSocketAsync(null)).WebSocket };
            lock (chatClients) chatClients.Add(client);
            try
            {
                ChatSend(client, "require_auth", new JsonObject());
                var buffer = new byte[8192];
                var message = new MemoryStream();
                while (true)
                {
                    WebSocketReceiveResult result = await client.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    ChatFrame(client, JsonNode.Parse(Encoding.UTF8.GetString(message.ToArray())).AsObject());
                    message.SetLength(0);
                }
            }
            catch (Exception) { }
            finally
            {
                lock (chatClients) chatClients.Remove(client);
                client.Socket.Abort();
            }
        }

        // one event from a client: {event, data, id}
        void ChatFrame(ChatClient client, JsonObject frame)
        {
            string ev = (string)frame["event"];
            var data = frame["data"] as JsonObject ?? new JsonObject();
            lock (gate)
            {
                Received.Add(ev);
                if (ev == "check_session")
                {
                    string session = (string)data["session"];
                    client.Authenticated = !string.IsNullOrEmpty(session) && session == (string)Account["session"];
                    if (client.Authenticated)
                        ChatSend(client, "authSuccess", new JsonObject { ["history"] = Copy(ChatHistory) });
                    else
                        ChatSend(client, "require_auth", new JsonObject());
                }
                else
                {
                    // a client that speaks before showing its session is asked for it again, and its line is not taken
                    if (!client.Authenticated)
                        ChatSend(client, "require_auth", new JsonObject());
                    else if (ev == "chat")
                    {
                        var line = new JsonObject { ["speaker"] = (string)data["speaker"], ["message"] = (string)data["message"] };
                        ChatHistory.Add(new JsonObject { ["type"] = "chat", ["msg"] = Copy(line) });
                        ChatClient[] all;
                        lock (chatClients) all = chatClients.ToArray();
                        foreach (ChatClient other in all)
                            ChatSend(other, "chat", Copy(line));
                    }
                }
            }
            ChatQueue(client, new JsonObject { ["ack"] = Copy(frame["id"]), ["data"] = new JsonObject() });
        }

        void ChatSend(ChatClient client, string ev, JsonNode data)
        {
            ChatQueue(client, new JsonObject { ["event"] = ev, ["data"] = data });
        }

        // frames to one client go out one after another, in the order they were queued
        void ChatQueue(ChatClient client, JsonObject frame)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(frame.ToJsonString());
            lock (client)
                client.Sending = client.Sending.ContinueWith(_ => client.Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
        }
    }
}
