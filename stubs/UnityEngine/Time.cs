// Stand-in for the Unity engine's Time: clocks advanced by EngineHost.Step (one call = one frame); real time here is
// the sum of the steps, so a run is repeatable.
namespace UnityEngine
{
    public sealed class Time
    {
        internal static float s_time, s_unscaledTime, s_deltaTime, s_unscaledDeltaTime, s_fixedTime, s_levelLoadTime;
        internal static float s_timeScale = 1f, s_fixedDeltaTime = 0.02f;
        internal static int s_frameCount;
        internal static bool s_inFixedUpdate;

        public static float time { get { return s_inFixedUpdate ? s_fixedTime : s_time; } }
        public static float deltaTime { get { return s_inFixedUpdate ? s_fixedDeltaTime : s_deltaTime; } }
        public static float unscaledTime { get { return s_unscaledTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        public static float fixedTime { get { return s_fixedTime; } }
        public static float fixedDeltaTime { get { return s_fixedDeltaTime; } set { s_fixedDeltaTime = value > 0.0001f ? value : 0.0001f; } }
        public static float maximumDeltaTime { get { return 1f / 3f; } set { } }
        public static float timeScale { get { return s_timeScale; } set { s_timeScale = value < 0f ? 0f : value; } }
        public static float realtimeSinceStartup { get { return s_unscaledTime; } }
        public static float timeSinceLevelLoad { get { return s_time - s_levelLoadTime; } }
        public static int frameCount { get { return s_frameCount; } }
    }
}
