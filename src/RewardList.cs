/*
 * Shows a reward popup built from a server reward JSON object. SetReward activates the popup and
 * starts SetRewardAni, which adds one row per hero, then one per material, then a single row each
 * for gold, carat, stamina, account exp and vip point, in that fixed order and only for fields
 * present. For every hero it opens the summon popup and waits until that popup calls
 * SetSummoning(false) before going on. At the end it repositions the grid and rewires the confirm
 * button to destroy the rows and close, followed by the optional endEvent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;

public class RewardList : MonoBehaviour {

	[SerializeField]
	UIScrollView scrollView;
	[SerializeField]
	UIGrid grid;
	[SerializeField]
	GameObject baseItem;
	[SerializeField]
	UIButton confirmBtn;
	[SerializeField]
	GameObject digTitle;


	List<GameObject> itemList = new List<GameObject>();

	/// <summary>
	/// Stays true while a hero summon is showing; the summon popup sets it false, and SetRewardAni
	/// sets it back to true before the next hero.
	/// </summary>
	bool summoning = true;

	void Awake () {
		gameObject.GetComponent<UIView> ().onCloseUI += RemoveItems;

		UIView ui = gameObject.GetComponent<UIView> ();
		ui.onOpenUI += PlayOpenSound;
		ui.onRestoreUI += PlayOpenSound;
		ui.onCloseUI += PlayCloseSound;
		ui.onCacheUI += PlayCloseSound;

		PlayOpenSound ();
	}
	void PlayOpenSound() {
		DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Button_Back");
	}
	void PlayCloseSound() {
		DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Button_Back");
	}

	/// <summary>
	/// Reached by name through an NGUI EventDelegate, so renaming it breaks the summon callback.
	/// </summary>
	void SetSummoning (bool on) {
		summoning = on;
	}

	public enum RewardType {
		gold,
		stamina,
		exp,
		carat,
		materaial,
		hero,
		vipPoint,
	}

	//등록된  아이템 보여줌
	public void SetReward (JsonData rewardData, bool isDig = false, EventDelegate endEvent = null) {
		digTitle.SetActive (isDig);

		// A coroutine cannot start on an inactive GameObject, so the popup is activated before
		// StartCoroutine.
		if(!gameObject.active)
			gameObject.SetActive(true);
		
		StartCoroutine (SetRewardAni (rewardData, endEvent));
	}

	public IEnumerator SetRewardAni (JsonData rewardData, EventDelegate endEvent = null) {
		GameObject go;
		RewardListItem item;
	
		if(ExJsonData.HasField(rewardData, "heroes")) {
			for(int i = 0; i < ExJsonData.GetField(rewardData, "heroes").Count; i++) {
				CreateItem(out go, out item);
				
				// The hero id string is used both to look up the display name and as the item id,
				// with a fixed amount of 1.
				item.SetReward (RewardType.hero, Singleton<IOCharacterBaseInfo>.GetInstance.GetName (ExJsonData.GetField(rewardData, "heroes")[i].ToString()), 1, ExJsonData.GetField(rewardData, "heroes")[i].ToString());
				itemList.Add(go);
				
				//소환 연출
				CommonHeroInfo heroInfo = Singleton<HeroManager>.GetInstance.GetAcquiredHeroById ((int)ExJsonData.GetField(rewardData, "heroes")[i]);
				GameObject summonGo = PopupContainer.GetPopupUI (UIView.OverlayViewName.summon_hero);
				// The delegate carries false as its single argument, so when the summon popup runs
				// it, the wait loop below ends; until then the coroutine yields once per frame.
				EventDelegate ed = new EventDelegate(this, "SetSummoning");
				ed.parameters[0].value = false;
				
				summonGo.GetComponent<SummonHero> ().SetSummonCharacter (heroInfo, ed);
				summonGo.GetComponent<UIView>().OpenUI();
				
				while(summoning) {
					yield return new WaitForEndOfFrame();
				}
				
				SetSummoning(true);
			}
		}
		
		if(ExJsonData.HasField(rewardData, "materials")) {
			for(int i = 0; i < ExJsonData.GetField(rewardData, "materials").Count; i++) {
				CreateItem(out go, out item);
				
				// Each material entry gives its id under "base" and its count under "amount"; the
				// name comes from the equipment table when GetContentsFromItemId returns "01" and
				// from the material table otherwise.
				string matId = ExJsonData.GetField(ExJsonData.GetField(rewardData, "materials")[i], "base").ToString();
				item.SetReward (RewardType.materaial, 
				                ContainerUtil.GetContentsFromItemId(matId) == "01" ? Singleton<EquipmentBaseInfo>.GetInstance.GetName(matId) : Singleton<MaterialBaseInfo>.GetInstance.GetName (matId),
				                (int)ExJsonData.GetField(ExJsonData.GetField(rewardData, "materials")[i], "amount"),
				                matId);
				itemList.Add(go);
			}
		}

		if(ExJsonData.HasField(rewardData, "gold")) {
			CreateItem(out go, out item);
			int goldValue = 0;
			// The value may arrive as a JSON string or a number: "1500" goes through
			// Convert.ToInt32 and 1500 is cast, both giving 1500. Carat, stamina and vip point
			// below are read the same way.
			if (ExJsonData.GetField(rewardData, "gold").IsString) {
				goldValue = System.Convert.ToInt32(ExJsonData.GetField(rewardData, "gold").ToString());
			} else {
				goldValue = (int)ExJsonData.GetField(rewardData, "gold");
			}
			item.SetReward (RewardType.gold, "Common_Goods_Gold", goldValue, string.Empty);
			itemList.Add(go);
		}
		if(ExJsonData.HasField(rewardData, "carat")) {
			CreateItem(out go, out item);
			int caratValue = 0;
			if (ExJsonData.GetField(rewardData, "carat").IsString) {
				caratValue = System.Convert.ToInt32(ExJsonData.GetField(rewardData, "carat").ToString());
			} else {
				caratValue = (int)ExJsonData.GetField(rewardData, "carat");
			}
			item.SetReward (RewardType.carat, "Common_Goods_Carat", caratValue, string.Empty);
			itemList.Add(go);
		}
		if(ExJsonData.HasField(rewardData, "stamina")) {
			CreateItem(out go, out item);
			int staminaValue = 0;
			if (ExJsonData.GetField(rewardData, "stamina").IsString) {
				staminaValue = System.Convert.ToInt32(ExJsonData.GetField(rewardData, "stamina").ToString());
			} else {
				staminaValue = (int)ExJsonData.GetField(rewardData, "stamina");
			}
			item.SetReward (RewardType.stamina, "Common_Goods_MainStamina", staminaValue, string.Empty);
			itemList.Add(go);
		}

		if(ExJsonData.HasField(rewardData, "account_exp")) {
			CreateItem(out go, out item);
			// Unlike the other currencies, account_exp is only read as a number.
			item.SetReward (RewardType.exp, "Common_Account_Exp", (int)ExJsonData.GetField(rewardData, "account_exp"), string.Empty);
			itemList.Add(go);
		}
		
		if(ExJsonData.HasField(rewardData, "vip_point")) {
			CreateItem(out go, out item);
			int pointValue = 0;
			if (ExJsonData.GetField(rewardData, "vip_point").IsString) {
				pointValue = System.Convert.ToInt32(ExJsonData.GetField(rewardData, "vip_point").ToString());
			} else {
				pointValue = (int)ExJsonData.GetField(rewardData, "vip_point");
			}
			item.SetReward (RewardType.vipPoint, "Common_Account_VipPoint", pointValue, string.Empty);
			itemList.Add(go);
		}
		grid.onReposition = scrollView.ResetPosition;
		grid.repositionNow = true;
		
		// A new list replaces any handlers left from an earlier showing, so OnConfirmBtnClick runs
		// first and endEvent, if given, runs after it.
		confirmBtn.onClick = new List<EventDelegate> ();
		confirmBtn.onClick.Add (new EventDelegate (this, "OnConfirmBtnClick"));
		if (endEvent != null)
			confirmBtn.onClick.Add (endEvent);
	}

	/// <summary>
	/// Clones the template row, puts it under the grid at unit scale and activates it; callers add
	/// it to itemList themselves.
	/// </summary>
	private void CreateItem(out GameObject go, out RewardListItem item) {
		go = Instantiate(baseItem, Vector3.zero,Quaternion.identity) as GameObject;			    
		item = go.GetComponent<RewardListItem>();
		go.transform.SetParent(grid.transform);
		go.transform.localScale = Vector3.one;
		go.SetActive(true);
	}

	public void OnConfirmBtnClick () {
		int count = itemList.Count;
		// Always takes index 0 and removes it, so the loop runs once per item counted at the
		// start.
		for(int i = 0; i < count; i++) {
			GameObject item = itemList[0];
			itemList.RemoveAt(0);
			DestroyImmediate(item);
		}

		gameObject.GetComponent<UIView> ().CloseUI ();
	}

	/// <summary>
	/// Clears every grid child whether or not it is in itemList; registered on onCloseUI in Awake.
	/// </summary>
	public void RemoveItems () {
		int childCount = grid.transform.childCount;
		for (int i = 0; i < childCount; i++) {
			// DestroyImmediate detaches the child at once, so the next one moves to index 0;
			// childCount is read before the loop.
			DestroyImmediate(grid.transform.GetChild(0).gameObject);
		}
	}
}
