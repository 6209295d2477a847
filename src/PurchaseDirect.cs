/*
 * Runs a one-tap screen that trades crystals for either gold or stamina, chosen by purchaseType.
 * SetUI reads the purchase count, the VIP cap and the next price from shared singletons whenever
 * the view is enabled or the purchase record changes. PurchaseOnClick checks these values, then
 * sends a purchase_direct request; the response handler updates the record, fills the result
 * labels and starts PurchaseAnimation. The preventClick overlay blocks the screen during the round
 * trip, then becomes the tap target that skips or dismisses the result.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using LitJson;

public class PurchaseDirect : MonoBehaviour
{
	public enum PurchaseType
	{
		gold = 0,
		stamina = 1
	}
	public SJLabel remainLabel;
	public GameObject defaultBox;
	public GameObject openedBox;
	public GameObject aura;
	public GameObject probability;
	public UILabel probabilityText;
	public GameObject preventClick;

	public UILabel maxPurcahseUI;
	public UILabel consumePurchaseUI;
	public UILabel acquiredAmountUI;
	public UILabel requireCrystalUI;

	public GameObject priceAcquired;
	public UILabel priceAcquiredLable;

	public PurchaseType purchaseType;

	private int purchaseCount;
	private int maxPurchase;
	private int requireCrystal;
	private int acquireAmount;
	/// <summary>
	/// Gold and stamina held just before the request so the response can compute the gain; -1 means
	/// no purchase is in flight, and each handler resets its value to -1 when done.
	/// </summary>
	private int exGold = -1;
	private int exStamina = -1;
	/// <summary>
	/// Crystal (carat) balance before the request; the drop measured after the response is reported
	/// to analytics as the amount spent.
	/// </summary>
	private int temp_carat = 0;

	private PlayerContext playerContext
	{
		get{return MonoSingletonWithCreate<PlayerContext>.GetInstance;}
	}
	private PlayRecords playRecords
	{
		get{return MonoSingletonWithCreate<PlayRecords>.GetInstance;}
	}
	private TELRIVIO.VIPPurchaseGoldInfo goldInfo
	{
		get{return Singleton<TELRIVIO.VIPPurchaseGoldInfo>.GetInstance;}
	}
	private TELRIVIO.VIPPurchaseStaminaInfo staminaInfo
	{
		get{return Singleton<TELRIVIO.VIPPurchaseStaminaInfo>.GetInstance;}
	}

	/// <summary>
	/// Hooks the same click sound to the view's open, restore, close and cache events, and also
	/// plays it once right away.
	/// </summary>
	void Awake()
	{
		UIView view = GetComponent<UIView>();
		view.onOpenUI += PlayOpenSound;
		view.onRestoreUI += PlayOpenSound;
		view.onCloseUI += PlayCloseSound;
		view.onCacheUI += PlayCloseSound;
		PlayOpenSound ();
	}
	void PlayOpenSound()
	{
		MasterAudio.PlaySound("Sound_Button_Back");
	}
	void PlayCloseSound()
	{
		MasterAudio.PlaySound("Sound_Button_Back");
	}

	/// <summary>
	/// Subscribes SetUI to purchase record changes so the counts stay current while the screen is
	/// shown; OnDisable removes the same handler, which keeps the subscriptions paired across
	/// repeated enable cycles.
	/// </summary>
	void OnEnable()
	{
		playRecords.OnPurchaseRecordChange += SetUI;
		SetUI();

		if(purchaseType == PurchaseType.gold)
		{
			Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.directstegold);
		}
		else
		{
			Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.directstemina);
		}
	}
	
	void OnDisable()
	{
		playRecords.OnPurchaseRecordChange -= SetUI;
	}

	/// <summary>
	/// Prices the next purchase, not the last one: with 2 purchases already made, the price and
	/// amount come from entry 3. The remaining-count label shows maxPurchase - purchaseCount, e.g.
	/// 10 - 2 = 8.
	/// </summary>
	private void SetUI()
	{
		DefaultView ();

		switch (purchaseType)
		{
		case PurchaseType.gold:
			remainLabel.SetTextByKey("Home_BuyGoods_RestCount", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Goods_Gold"));
			purchaseCount = playRecords.GetGoldPurchaseRecord();
			maxPurchase = goldInfo.GetMaxPurchaseCount(playerContext.VIPLevel);
			requireCrystal = goldInfo.GetPrice(purchaseCount + 1);
			// Only element 0 of the gold table entry is used as the base amount.
			acquireAmount = goldInfo.GetGold(purchaseCount + 1)[0];
			consumePurchaseUI.text = (maxPurchase - purchaseCount).ToString();
			maxPurcahseUI.text = maxPurchase.ToString();
			acquiredAmountUI.text = acquireAmount.ToString();
			requireCrystalUI.text = requireCrystal.ToString ();
			break;

		case PurchaseType.stamina:
			remainLabel.SetTextByKey("Home_BuyGoods_RestCount", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Goods_MainStamina"));
			purchaseCount = playRecords.GetStaminaPurchaseRecord();
			maxPurchase = staminaInfo.GetMaxPurchaseCount(playerContext.VIPLevel);
			requireCrystal = staminaInfo.GetPrice(purchaseCount + 1);
			acquireAmount = staminaInfo.GetStamina(purchaseCount + 1);
			consumePurchaseUI.text = (maxPurchase - purchaseCount).ToString();
			maxPurcahseUI.text = maxPurchase.ToString();
			acquiredAmountUI.text = acquireAmount.ToString();
			requireCrystalUI.text = requireCrystal.ToString ();
			break;
		}
	}
	/// <summary>
	/// Puts the screen back in the closed-box state and hides the click overlay, so every SetUI
	/// call also ends any result display.
	/// </summary>
	private void DefaultView()
	{
		defaultBox.SetActive(true);
		openedBox.SetActive(false);
		aura.SetActive(false);
		probability.SetActive(false);
		preventClick.gameObject.SetActive(false);

		priceAcquired.SetActive (false);
	}

	/// <summary>
	/// Checks run in order and each one stops the purchase: a price of -1 from the table, then the
	/// VIP-level cap being reached, then RequireCaratPopup returning true for the price.
	/// </summary>
	public void PurchaseOnClick()
	{
		if(requireCrystal == -1)
		{
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Purchase Count is Max in data", "Common_Button_Confirm");
			return;
		}
		if(purchaseCount >= maxPurchase)
		{
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_VIPLevel", "Common_Button_Confirm");
			return;
		}
		if(PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireCaratPopup(requireCrystal))
		{
			return;
		}


		switch(purchaseType)
		{
		case PurchaseType.gold:
			RequestPurchaseGold();
			break;
		case PurchaseType.stamina:
			RequestPurchaseStamina();
			break;
		}
	}

	#region GOLD
	private void RequestPurchaseGold()
	{
		var data = new LitJson.JsonData();
		data["product_id"] = "PurchaseGold";
		exGold = playerContext.Gold;
		temp_carat = playerContext.Carat;
		
		// The overlay is widened to 1280x800 to catch every tap while the request is out;
		// PurchaseAnimation later shrinks it to 330x400.
		preventClick.SetActive(true);
		preventClick.GetComponent<BoxCollider>().size = new Vector3(1280, 800, 1);
		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("purchase_direct", data, ResponsePurchaseGold, OnPurchaseGoldFailed);
	}
	/// <summary>
	/// Gain is current gold minus exGold, and the shown multiple is gain / acquireAmount in integer
	/// division, e.g. 2500 gained on a base of 1000 shows 2.
	/// </summary>
	private void ResponsePurchaseGold(LitJson.JsonData data)
	{
		MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdatePurchaseRecord(data.GetField("purchase_direct"));
		if(exGold > 0)
		{
			probabilityText.text = ((playerContext.Gold - exGold) / acquireAmount).ToString();
			priceAcquiredLable.text = (playerContext.Gold - exGold).ToString ();
		}

		purchaseCount = playRecords.GetGoldPurchaseRecord();
		consumePurchaseUI.text = (maxPurchase - purchaseCount).ToString();

		// Plays one gold sound per whole multiple, 0.4 s apart: a multiple of 3 schedules sounds
		// at 0, 0.4 and 0.8 s.
		for(int i = 0; i < (playerContext.Gold - exGold) / acquireAmount; i++)
		{
			float time = 0.4f*i;
			MasterAudio.PlaySound("Sound_GainGold_2", 1f,null, time);
		}

		StartCoroutine("PurchaseAnimation");

		exGold = -1;
		// Reports the crystals spent, e.g. 500 before and 450 after gives 50.
		Singleton<GoogleAnalyticsLog>.GetInstance.BuyGold (temp_carat - playerContext.Carat);
		temp_carat = 0;
	}

	private void OnPurchaseGoldFailed(string msg)
	{
		Debug.Log(msg);
	}
	#endregion

	#region STAMINA
	private void RequestPurchaseStamina()
	{
		var data = new LitJson.JsonData();
		data["product_id"] = "PurchaseStamina";
		exStamina = playerContext.Stamina;
		temp_carat = playerContext.Carat;
		
		preventClick.SetActive(true);
		preventClick.GetComponent<BoxCollider>().size = new Vector3(1280, 800, 1);
		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("purchase_direct", data, ResponsePurchaseStamina, OnPurchaseStaminaFailed);
	}
	/// <summary>
	/// Unlike the gold path, the acquired label shows the table amount rather than the measured
	/// gain, and a single stamina sound plays.
	/// </summary>
	private void ResponsePurchaseStamina(LitJson.JsonData data)
	{
		MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdatePurchaseRecord(data.GetField("purchase_direct"));
		if(exStamina >= 0)
		{
			probabilityText.text = ((playerContext.Stamina - exStamina) / acquireAmount).ToString();
			priceAcquiredLable.text =  acquireAmount.ToString();
		}

		purchaseCount = playRecords.GetStaminaPurchaseRecord();
		consumePurchaseUI.text = (maxPurchase - purchaseCount).ToString();

		MasterAudio.PlaySound("Sound_GainStamina");

		StartCoroutine("PurchaseAnimation");
		
		exStamina = -1;
		Singleton<GoogleAnalyticsLog>.GetInstance.ResetStamina (temp_carat - playerContext.Carat);
	}

	private void OnPurchaseStaminaFailed(string msg)
	{
		Debug.Log(msg);
	}
	#endregion


	/// <summary>
	/// Shows 0.3 s of aura before opening the box and showing the gain; inAnimation marks this
	/// window so PreventClick can jump to the end. The probability panel appears for gold only.
	/// </summary>
	IEnumerator PurchaseAnimation()
	{
		inAnimation = true;

		aura.SetActive(true);

		yield return new WaitForSeconds(0.3f);

		openedBox.SetActive(true);
		defaultBox.SetActive(false);

		priceAcquired.SetActive (true);

		if(purchaseType == PurchaseType.gold)
		{
			probability.SetActive(true);
		}

		preventClick.GetComponent<BoxCollider>().size = new Vector3(330, 400, 1);
		inAnimation = false;
	}

	/// <summary>
	/// End state used when the animation is skipped; it sets the same overlay size the animation
	/// ends with, so the next tap dismisses the result.
	/// </summary>
	private void StopAnimations()
	{
		aura.SetActive(true);

		openedBox.SetActive(true);
		defaultBox.SetActive(false);

		priceAcquired.SetActive (false);

		if(purchaseType == PurchaseType.gold)
		{
			probability.SetActive(true);
		}
		else
		{
			probability.SetActive(false);
		}

		preventClick.GetComponent<BoxCollider>().size = new Vector3(330, 400, 1);
	}

	private bool inAnimation;
	/// <summary>
	/// Tap handler for the overlay: during the animation it stops the coroutine and jumps to the
	/// end state; otherwise it reloads the screen through SetUI and hides the overlay. Stopping by
	/// string works only because the coroutine was started with the same string.
	/// </summary>
	public void PreventClick()
	{
		if(inAnimation)
		{
			StopCoroutine("PurchaseAnimation");

			StopAnimations();

			inAnimation = false;
		}
		else
		{
			SetUI();
			preventClick.SetActive(false);
		}
	}

	public void CloseUI()
	{
		gameObject.SetActive(false);
	}
}
