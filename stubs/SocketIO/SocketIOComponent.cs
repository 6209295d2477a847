// Stand-in for SocketIO for Unity's SocketIOComponent and SocketIOEvent. The socket is inert here (the chat and
// guild-war servers are not rebuilt): Connect reaches nothing, socket.IsConnected stays false, no event
// given to On ever arrives, and Emit sends nothing (its ack callback is never called).
using System;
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
        public bool IsConnected { get; internal set; }
    }

    public class SocketIOComponent : MonoBehaviour
    {
        private readonly SocketState state = new SocketState();

        public SocketState socket { get { return state; } }

        public void Connect()
        {
            Debug.Log("SocketIO: no socket server here; staying disconnected");
        }

        public void Close()
        {
            state.IsConnected = false;
        }

        public void On(string ev, Action<SocketIOEvent> callback) { }

        public void Emit(string ev, JSONObject data) { }

        public void Emit(string ev, JSONObject data, Action<JSONObject> action) { }
    }
}
