// Stand-in for the Toast (NHN) LogNCrash and Analytics SDKs: calls are accepted, nothing is sent; results are 0 (success).
namespace Toast.LogNCrash
{
    public static class LogNCrash
    {
        public static void Initialize() { }
        public static void SendError(string msg) { }
    }

    public static class LogNCrashSettings
    {
        public static string SetterVersion { get; set; }
    }
}

namespace Toast.Analytics
{
    public static class GameAnalytics
    {
        public static int initializeSdk(string appId, string companyId, string appVersion, bool useLoggingUserId) { return 0; }
        public static int traceActivation() { return 0; }
        public static int traceDeactivation() { return 0; }
        public static int traceLevelUp(int level) { return 0; }
        public static int tracePurchase(string itemCode, float payment, float unitCost, string currency, int level) { return 0; }
    }
}
