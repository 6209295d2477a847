/*
 * Runs a gold-only purchase screen. SetUI loads the purchase count, the VIP cap, and the next
 * price and amount. PurchaseOnClick checks them and sends purchase_direct; the response fills the
 * multiple label and starts PurchaseAnimation, which drives the aura, box and probability tweens.
 * The preventClick overlay covers the screen during the request and afterwards skips or dismisses
 * the result.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class PurchaseGold : MonoBehaviour
{
	public GameObject defaultBox;
	public GameObject openedBox;
	public MoveAnimation opendBoxAni;
	public GameObject aura;
	public ScaleAnimation aura1Ani;
	public ScaleAnimation aura2Ani;
	public GameObject probability;
	public UILabel probabilityText;
	public ScaleAnimation probabilityAni1;
	public AlphaAnimation probabilityAni2;
	public AlphaAnimation probabilityAni3;
	public GameObject preventClick;

	public UILabel maxPurcahseUI;
	public UILabel consumePurchaseUI;
	public UILabel acquiredGoldUI;
	public UILabel requireCrystalUI;
	public UIButton buyButtonUI;

	private int purchaseCount;
	private int maxPurchase;
	private int requireCrystal;
	private int acquireAmount;
	private int exGold = -1;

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


	void OnEnable()
	{
		playRecords.OnPurchaseRecordChange += SetUI;
		SetUI();
	}
	
	void OnDisable()
	{
		playRecords.OnPurchaseRecordChange -= SetUI;
	}
	
	/// <summary>
	/// The count label here shows purchases already made, not those remaining; the price and amount
	/// are looked up for the next purchase, index purchaseCount + 1.
	/// </summary>
	private void SetUI()
	{
		DefaultView();
		
		purchaseCount = playRecords.GetGoldPurchaseRecord();
		maxPurchase = goldInfo.GetMaxPurchaseCount(playerContext.VIPLevel);
		requireCrystal = goldInfo.GetPrice(purchaseCount + 1);
		acquireAmount = goldInfo.GetGold(purchaseCount + 1)[0];
		consumePurchaseUI.text = purchaseCount.ToString ();
		maxPurcahseUI.text = maxPurchase.ToString();
		acquiredGoldUI.text = acquireAmount.ToString();
		requireCrystalUI.text = requireCrystal.ToString ();
	}
	private void DefaultView()
	{
		defaultBox.SetActive(true);
		openedBox.SetActive(false);
		aura.SetActive(false);
		probability.SetActive(false);
		preventClick.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Stops at the first failing check: a price of -1 from the table, the VIP cap reached, or
	/// RequireCaratPopup returning true for the price.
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
		RequestPurchaseGold();
	}
	
	private void RequestPurchaseGold()
	{
		var data = new LitJson.JsonData();
		data["product_id"] = "PurchaseGold";
		// Remembered so the response can derive the gain; reset to -1 once the response is
		// handled.
		exGold = playerContext.Gold;

		preventClick.SetActive(true);
		preventClick.GetComponent<BoxCollider>().size = new Vector3(1280, 800, 1);
		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("purchase_direct", data, ResponsePurchaseGold, OnPurchaseGoldFailed);
	}
	private void ResponsePurchaseGold(LitJson.JsonData data)
	{
		MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdatePurchaseRecord(data.GetField("purchase_direct"));
		// The shown multiple is (gold now - exGold) / acquireAmount in integer division, e.g. 3200
		// gained on 1000 shows 3. When exGold is 0 the label keeps its old text.
		if(exGold > 0)
			probabilityText.text = ((playerContext.Gold - exGold) / acquireAmount).ToString();

		StartCoroutine("PurchaseAnimation");

		exGold = -1;
	}
	private void OnPurchaseGoldFailed(string msg)
	{
		Debug.Log(msg);
	}
	
	/// <summary>
	/// Shows 0.3 s of aura, then starts the opened-box and probability tweens; after a further 1.5
	/// s the overlay shrinks to 330x400 and inAnimation clears, so a tap within that 1.8 s window
	/// skips the animation instead of dismissing the result.
	/// </summary>
	IEnumerator PurchaseAnimation()
	{
		inAnimation = true;

		aura.SetActive(true);
		aura1Ani.StartAnimation();
		aura2Ani.StartAnimation();

		yield return new WaitForSeconds(0.3f);

		openedBox.SetActive(true);
		defaultBox.SetActive(false);
		opendBoxAni.StartAnimation();
		probability.SetActive(true);
		probabilityAni1.StartAnimation();
		probabilityAni2.StartAnimation();
		probabilityAni3.StartAnimation();

		yield return new WaitForSeconds(1.5f);
		
		preventClick.GetComponent<BoxCollider>().size = new Vector3(330, 400, 1);
		inAnimation = false;
	}

	private bool inAnimation;
	/// <summary>
	/// Sets every object to the state PurchaseAnimation leaves when it runs to completion and stops
	/// each tween, so a skipped animation lands in the same visible result.
	/// </summary>
	private void StopAnimations()
	{
		aura.SetActive(true);
		openedBox.SetActive(true);
		defaultBox.SetActive(false);
		probability.SetActive(true);
		
		aura1Ani.StopAnimation();
		aura2Ani.StopAnimation();
		opendBoxAni.StopAnimation();
		
		probabilityAni1.StopAnimation();
		probabilityAni2.StopAnimation();
		probabilityAni3.StopAnimation();

		preventClick.GetComponent<BoxCollider>().size = new Vector3(330, 400, 1);
	}
	/// <summary>
	/// Overlay tap: skips the animation if it is running; otherwise it refreshes through SetUI and
	/// hides the overlay, ready for the next purchase.
	/// </summary>
	public void PreventClick()
	{
		// if animation
		if(inAnimation)
		{
			StopCoroutine("PurchaseAnimation");

			StopAnimations();
			
			inAnimation = false;
		}
		// after animation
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
