/*
 * Starts the Toast Analytics SDK in Start with the client version. It traces activation on start
 * and resume and deactivation on pause, and forwards level-ups and purchases.
 */
using System.Diagnostics;
using Toast.Analytics;
using UnityEngine;

public class ToastAnalyticsManager : MonoSingleton<ToastAnalyticsManager>
{
	public ToastAnalyticsManager()
	{
	}

	private void Awake()
	{
		base.InitializeSingleton(null);
	}

	private void initSDK()
	{
		int num = GameAnalytics.initializeSdk("YOUR_APP_KEY", "YOUR_COMPANY_ID", Singleton<Boracay>.GetInstance.GetClientVersion(), false);
		// A nonzero result is logged in hex, but activation is still traced afterwards.
		if (num != 0)
		{
			UnityEngine.Debug.LogErrorFormat("failed to initialize gameanalytics sdk {0:X}", new object[]
			{
				num
			});
		}
		GameAnalytics.traceActivation();
	}

	private void Start()
	{
		this.initSDK();
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			GameAnalytics.traceDeactivation();
		}
		else
		{
			GameAnalytics.traceActivation();
		}
	}

	public static void SetUserLevel(int level)
	{
		GameAnalytics.traceLevelUp(level);
	}

	public void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId = null)
	{
		// Non-live builds only log the purchase arguments.
		if (!Singleton<Boracay>.GetInstance.IsLive)
		{
			UnityEngine.Debug.LogFormat("ToastAnalyticsManager.TrackPurchase ({0}, {1}, {2}, {3})", new object[]
			{
				productId,
				currencyCode,
				productPrice,
				campaignId
			});
			return;
		}
		// The price is passed for both price arguments, along with the player's current level.
		GameAnalytics.tracePurchase(productId, (float)productPrice, (float)productPrice, currencyCode, MonoSingletonWithCreate<PlayerContext>.GetInstance.Level);
	}
}
