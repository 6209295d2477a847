// Stand-in for the Unity engine's Application: paths (set through EngineHost), a desktop platform, scene loading by
// name (carried out by EngineHost at the start of the next frame) and Quit, which the host reads.
namespace UnityEngine
{
    public sealed class Application
    {
        public static string dataPath { get { return EngineHost.DataPath; } }
        public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        /// <summary>
        /// These are fixed values here, whatever the machine. Unity reports the actual platform,
        /// network state, build version and identifier.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static string version { get { return "1.0"; } }
        public static string bundleIdentifier { get { return "standin.app"; } }
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }
        public static int loadedLevel { get { return EngineHost.s_loadedLevel; } }
        public static string loadedLevelName { get { return EngineHost.s_loadedLevelName; } }

        public static void LoadLevel(string name) { EngineHost.QueueLoad(name, false); }
        public static void LoadLevel(int index) { EngineHost.QueueLoad(EngineHost.SceneName(index), false); }
        public static void LoadLevelAdditive(string name) { EngineHost.QueueLoad(name, true); }
        public static void LoadLevelAdditive(int index) { EngineHost.QueueLoad(EngineHost.SceneName(index), true); }
        public static AsyncOperation LoadLevelAsync(string levelName) { return EngineHost.QueueLoad(levelName, false); }
        public static AsyncOperation LoadLevelAsync(int index) { return EngineHost.QueueLoad(EngineHost.SceneName(index), false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return EngineHost.QueueLoad(levelName, true); }
        public static AsyncOperation LoadLevelAdditiveAsync(int index) { return EngineHost.QueueLoad(EngineHost.SceneName(index), true); }

        public static void Quit() { EngineHost.QuitRequested = true; }
        /// <summary>
        /// Only logs the link; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }
}
