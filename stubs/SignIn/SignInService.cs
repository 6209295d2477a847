// Stand-in for the native platform sign-in services on the device (the Naver, Google Play Games,
// Google+, Facebook and Game Center SDKs that AuthManager drives). None of them is rebuilt here:
// every login is answered that nobody is signed in ({"status":false}) and every logout that the
// player is signed out ({"status":true}). As the native plugins do, the answer is sent as JSON to a
// method of the named GameObject, on the next frame; Facebook's SDK answers its caller's delegate instead.
using System;
using UnityEngine;

namespace SignIn
{
    public static class SignInService
    {
        public static void Login(string service, string callbackObject, string callbackMethod)
        {
            Answer(callbackObject, callbackMethod, "{\"status\":false}");
        }

        public static void Logout(string service, string callbackObject, string callbackMethod)
        {
            Answer(callbackObject, callbackMethod, "{\"status\":true}");
        }

        public static void Login(string service, Action<string> callback)
        {
            EngineHost.Post(() => callback("{\"status\":false}"));
        }

        public static void Logout(string service, Action<string> callback)
        {
            EngineHost.Post(() => callback("{\"status\":true}"));
        }

        static void Answer(string callbackObject, string callbackMethod, string json)
        {
            EngineHost.Post(() =>
            {
                // A receiver that is gone by then gets nothing, as with the native message.
                GameObject receiver = GameObject.Find(callbackObject);
                if (receiver != null)
                    receiver.SendMessage(callbackMethod, json, SendMessageOptions.DontRequireReceiver);
            });
        }
    }
}
