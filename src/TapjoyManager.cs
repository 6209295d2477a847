/*
 * Sets up Tapjoy and Facebook when the singleton initializes. Once Tapjoy connects, it requests
 * four AppLaunch placements. After the "home" scene has loaded, ShowAppLaunchPlacement shows the
 * ready ones one at a time. The dismiss handler sets Dismissed, which lets the show coroutine move
 * to the next placement. Purchases go to Tapjoy only in live builds.
 */
using Facebook;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using TapjoyUnity;
using UnityEngine;

public class TapjoyManager : MonoSingleton<TapjoyManager>
{
	private const int MaxAppLaunchPlacement = 10;

	/// <summary>
	/// Set when the "home" scene loads; ShowAppLaunchPlacement waits on it.
	/// </summary>
	private bool readyToShow;

	/// <summary>
	/// Reset before each ShowContent and set by HandlePlacementContentDismiss; the show loop polls
	/// it every frame.
	/// </summary>
	private bool Dismissed;

	/// <summary>
	/// Holds placements in request order. It is emptied after a showing pass or on destroy, so each
	/// list is shown at most once.
	/// </summary>
	private List<TJPlacement> AppLaunchPlacements = new List<TJPlacement>();

	public TapjoyManager()
	{
	}

	private void Awake()
	{
		// Connect and FB.Init are passed as the callback to InitializeSingleton.
		base.InitializeSingleton(delegate
		{
			this.Connect();
			FB.Init(new InitDelegate(this.OnInitComplete), null, null);
		});
	}

	private void OnInitComplete()
	{
		FB.ActivateApp();
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// On resume, activation is reported only once FB init has completed.
		if (!pauseStatus && FB.IsInitialized)
		{
			FB.ActivateApp();
		}
	}

	public void Connect()
	{
		Tapjoy.OnConnectSuccess += new Tapjoy.OnConnectSuccessHandler(this.HandleConnectSuccess);
		Tapjoy.OnConnectFailure += new Tapjoy.OnConnectFailureHandler(this.HandleConnectFailure);
		TJPlacement.OnRequestSuccess += new TJPlacement.OnRequestSuccessHandler(this.HandlePlacementRequestSuccess);
		TJPlacement.OnRequestFailure += new TJPlacement.OnRequestFailureHandler(this.HandlePlacementRequestFailure);
		TJPlacement.OnContentReady += new TJPlacement.OnContentReadyHandler(this.HandlePlacementContentReady);
		TJPlacement.OnContentShow += new TJPlacement.OnContentShowHandler(this.HandlePlacementContentShow);
		TJPlacement.OnContentDismiss += new TJPlacement.OnContentDismissHandler(this.HandlePlacementContentDismiss);
		// Handlers are attached before the request coroutine starts, so every request callback is
		// logged.
		base.StartCoroutine(this.RequestAppLaunchPlacement());
	}

	private IEnumerator RequestAppLaunchPlacement()
	{
		// Placements can only be created after connecting, so this polls once per frame until
		// then.
		while (!Tapjoy.IsConnected)
		{
			yield return null;
		}
		// AppLaunch1 and AppLaunch2 are always requested. Then two of 3 to 6 are taken after
		// ContainerUtil.Shuffle reorders the list. An order of 5,3,6,4 requests AppLaunch5 and
		// AppLaunch3.
		for (int i = 1; i <= 2; i++)
		{
			TJPlacement p = TJPlacement.CreatePlacement("AppLaunch" + i);
			p.RequestContent();
			this.AppLaunchPlacements.Add(p);
		}
		List<int> launchIndex = new List<int>
		{
			3,
			4,
			5,
			6
		};
		ContainerUtil.Shuffle<int>(launchIndex);
		for (int j = 0; j < 2; j++)
		{
			TJPlacement p = TJPlacement.CreatePlacement("AppLaunch" + launchIndex[j]);
			p.RequestContent();
			this.AppLaunchPlacements.Add(p);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		this.AppLaunchPlacements.Clear();
		if (Tapjoy.IsConnected)
		{
			Tapjoy.OnConnectSuccess -= new Tapjoy.OnConnectSuccessHandler(this.HandleConnectSuccess);
			Tapjoy.OnConnectFailure -= new Tapjoy.OnConnectFailureHandler(this.HandleConnectFailure);
			TJPlacement.OnRequestSuccess -= new TJPlacement.OnRequestSuccessHandler(this.HandlePlacementRequestSuccess);
			TJPlacement.OnRequestFailure -= new TJPlacement.OnRequestFailureHandler(this.HandlePlacementRequestFailure);
			TJPlacement.OnContentReady -= new TJPlacement.OnContentReadyHandler(this.HandlePlacementContentReady);
			TJPlacement.OnContentShow -= new TJPlacement.OnContentShowHandler(this.HandlePlacementContentShow);
			TJPlacement.OnContentDismiss -= new TJPlacement.OnContentDismissHandler(this.HandlePlacementContentDismiss);
		}
	}

	public void HandleConnectSuccess()
	{
		UnityEngine.Debug.Log("Tapjoy Connect Success");
		// Cohort variable 1 is set to "google" on every successful connect.
		Tapjoy.SetUserCohortVariable(1, "google");
	}

	public void HandleConnectFailure()
	{
		UnityEngine.Debug.Log("Tapjoy Connect Failure");
	}

	private void OnLevelWasLoaded(int level)
	{
		if (Application.loadedLevelName == "home")
		{
			this.readyToShow = true;
		}
	}

	public IEnumerator ShowAppLaunchPlacement()
	{
		// Returns at once if Tapjoy is not connected when called; it does not wait for a
		// connection.
		if (!Tapjoy.IsConnected)
		{
			yield break;
		}
		while (!this.readyToShow)
		{
			yield return null;
		}
		// Placements with no available or ready content are skipped, not retried. Each shown one
		// blocks the loop until its dismiss callback arrives.
		for (int i = 0; i < this.AppLaunchPlacements.Count; i++)
		{
			if (this.AppLaunchPlacements[i].IsContentAvailable())
			{
				if (this.AppLaunchPlacements[i].IsContentReady())
				{
					this.Dismissed = false;
					this.AppLaunchPlacements[i].ShowContent();
					while (!this.Dismissed)
					{
						yield return null;
					}
				}
			}
		}
		this.AppLaunchPlacements.Clear();
		yield break;
	}

	public void HandlePlacementRequestSuccess(TJPlacement placement)
	{
		UnityEngine.Debug.LogWarning(string.Format("Tapjoy req success {0}", placement.GetName()));
	}

	public void HandlePlacementRequestFailure(TJPlacement placement, string error)
	{
		UnityEngine.Debug.LogWarning(string.Format("Tapjoy req failure {0}", error));
	}

	public void HandlePlacementContentReady(TJPlacement placement)
	{
		UnityEngine.Debug.LogWarning(string.Format("Tapjoy content ready {0}", placement.GetName()));
	}

	public void HandlePlacementContentShow(TJPlacement placement)
	{
		UnityEngine.Debug.LogWarning(string.Format("Tapjoy content show {0}", placement.GetName()));
	}

	public void HandlePlacementContentDismiss(TJPlacement placement)
	{
		UnityEngine.Debug.LogWarning(string.Format("Tapjoy content dismiss {0}", placement.GetName()));
		this.Dismissed = true;
	}

	public void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId = null)
	{
		// In non-live builds, purchases are only logged; in live builds they are sent only while
		// connected.
		if (!Singleton<Boracay>.GetInstance.IsLive)
		{
			UnityEngine.Debug.LogFormat("Tapjoy.TrackPurchase ({0}, {1}, {2}, {3})", new object[]
			{
				productId,
				currencyCode,
				productPrice,
				campaignId
			});
			return;
		}
		if (Tapjoy.IsConnected)
		{
			Tapjoy.TrackPurchase(productId, currencyCode, productPrice, campaignId);
		}
	}
}
