// Stand-in for the Unity engine's Debug: log lines to the console with a level prefix (thread-safe); Break does nothing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Each call becomes one Console.Out line written under a lock; LogType.Assert has no prefix of
    /// its own and prints as [Log].
    /// </summary>
    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix;
            switch (type)
            {
                case LogType.Warning: prefix = "[Warning] "; break;
                case LogType.Error: prefix = "[Error] "; break;
                case LogType.Exception: prefix = "[Exception] "; break;
                default: prefix = "[Log] "; break;
            }
            lock (gate) Console.Out.WriteLine(prefix + text);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }

        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }

        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }

        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

        public static void Break() { }
    }
}
