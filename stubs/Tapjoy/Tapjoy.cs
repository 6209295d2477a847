// Stand-in for the Tapjoy Unity SDK (namespace TapjoyUnity): never connects, so no placement content is offered.
namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public delegate void OnConnectSuccessHandler();
        public delegate void OnConnectFailureHandler();

        public static event OnConnectSuccessHandler OnConnectSuccess;
        public static event OnConnectFailureHandler OnConnectFailure;

        /// <summary>
        /// Always false here; in the Tapjoy SDK it turns true after a successful connect, and this
        /// stub never raises either connect event.
        /// </summary>
        public static bool IsConnected { get { return false; } }

        public static void SetUserCohortVariable(int variableIndex, string value) { }
        public static void SetUserLevel(int userLevel) { }
        public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId) { }
    }

    public class TJPlacement
    {
        public delegate void OnRequestSuccessHandler(TJPlacement placement);
        public delegate void OnRequestFailureHandler(TJPlacement placement, string error);
        public delegate void OnContentReadyHandler(TJPlacement placement);
        public delegate void OnContentShowHandler(TJPlacement placement);
        public delegate void OnContentDismissHandler(TJPlacement placement);

        public static event OnRequestSuccessHandler OnRequestSuccess;
        public static event OnRequestFailureHandler OnRequestFailure;
        public static event OnContentReadyHandler OnContentReady;
        public static event OnContentShowHandler OnContentShow;
        public static event OnContentDismissHandler OnContentDismiss;

        readonly string name;

        TJPlacement(string placementName)
        {
            name = placementName;
        }

        public static TJPlacement CreatePlacement(string placementName)
        {
            return new TJPlacement(placementName);
        }

        public string GetName() { return name; }
        public bool IsContentAvailable() { return false; }
        public bool IsContentReady() { return false; }

        /// <summary>
        /// Does nothing and raises none of the placement events, so content is never ready, unlike
        /// the SDK, which requests it from its server.
        /// </summary>
        public void RequestContent() { }

        public void ShowContent() { }
    }
}
