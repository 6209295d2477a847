/*
 * Fills an item detail popup, either for one equipment slot of a hero or for an item picked from a
 * list. It shows the item's icon, name, owned count, positive stats and required level.
 * SetEquipSelectedPopup stores the hero, slot and item id, which RestoreCountAndBtn, ResetView and
 * WearEquip read back later. When the extra panel is shown, the main panel moves aside and a
 * crafting route begins. InitOrder seeds the route, AddOrder appends entries, RemoveOrder trims it
 * back, and ViewItem picks the craft tab or the acquisition tab.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;
using TELRIVIO;

// 아이템 설명 팝업
public class EquipSelectPopup : MonoBehaviour {
	[SerializeField] private GameObject equipmentMainPopup;
	[SerializeField] private GameObject equipmentMainPopupCloseBtn;
	[SerializeField] private GameObject equipmentExtraPopup;

	// 탭
	[SerializeField] private EquipmentCraftTab equipCraftTab;
	[SerializeField] private MaterialRouteTab materialRouteTab;

	// 장비 정보
	[SerializeField] private UITexture itemIcon;
	[SerializeField] private SJLabel itemNameLabel;
	[SerializeField] private UILabel owningAmountLabel;

	// 장비 수치
	[SerializeField] private GameObject[] statLabelObj;
	/// <summary>
	/// Three parallel arrays indexed by row. Row i holds the i-th stat above zero, so each array
	/// needs at least as many rows as an item can have positive stats.
	/// </summary>
	[SerializeField] private SJLabel[] statLabelStatName;
	[SerializeField] private UILabel[] statLabelStatValue;
	[SerializeField] private UIGrid statGrid;

	// 장비 요구 레벨
	[SerializeField] private UILabel itemRequiredLvLabel;
	[SerializeField] private Color levelFullColor;
	[SerializeField] private Color levelLackColor;

	// 장비 장착 버튼
	[SerializeField] private UIButton itemSeceltViewBtn;
	[SerializeField] private SJLabel itemSeceltViewBtnLabel;
	/// <summary>
	/// Overlay that is shown over the action button when equipping is not possible.
	/// </summary>
	[SerializeField] private GameObject itemSeceltViewBtnBlock;

	[SerializeField] private UIGrid OrderListGrid;
	[SerializeField] private GameObject OrderListItem;
	[SerializeField] private GameObject OrderListArrow;

	/// <summary>
	/// Hero and slot stored by SetEquipSelectedPopup. They stay null until that method runs, and
	/// SetEquipSelectPopup leaves them unchanged.
	/// </summary>
	private CommonHeroInfo heroInfo;
	private int equipPos;
	/// <summary>
	/// Id of the item shown now; both setup methods assign it.
	/// </summary>
	private int equipId;

	/// <summary>
	/// Route entries in display order: the root item at index 0, then arrow and item objects
	/// alternating, added in pairs by AddOrder.
	/// </summary>
	private List<GameObject> itemOrderList = new List<GameObject>();

	/// <summary>
	/// defaultPos is used when the main panel stands alone, and movedPos when the extra panel is
	/// shown beside it.
	/// </summary>
	[SerializeField] private Vector3 defaultPos;
	[SerializeField] private Vector3 movedPos;

	// 테이블 정보 확보.
	private EquipmentBaseInfo equipBaseInfo
	{
		get {
			return EquipmentBaseInfo.GetInstance;
		}
	}
	
	private MaterialManager matManager
	{
		get
		{
			return MaterialManager.GetInstance;
		}
	}
	
	private EquipmentCraftInfo equipCraftInfo
	{
		get
		{
			return EquipmentCraftInfo.GetInstance;
		}
	}
	
	private MaterialBaseInfo matBaseInfo
	{
		get
		{
			return MaterialBaseInfo.GetInstance;
		}
	}

	void Awake()
	{
		// Plain assignment replaces any earlier handler. The += lines after it add the sound and
		// review handlers on top, so moving these two assignments below the += lines would drop
		// those additions.
		this.GetComponent<UIView>().onRestoreUI = RestoreCountAndBtn;
		this.GetComponent<UIView>().onCloseUI = ViewContainer.GetViewUI(UIView.BaseViewName.detail_hero_view).GetComponent<DetailHeroInfo>().ResetView;

		UIView viewComp = this.GetComponent<UIView>();
		viewComp.onOpenUI += PlayOpenSound;
		viewComp.onRestoreUI += PlayOpenSound;
		viewComp.onReViewUI += Review;
		viewComp.onCloseUI += PlayCloseSound;
		viewComp.onCacheUI += PlayCloseSound;

		PlayOpenSound();
	}

	private void PlayOpenSound()
	{
		// Opening and closing use the same sound key.
		DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Button_Back");
	}

	private void PlayCloseSound()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Button_Back");
	}

	/// <summary>
	/// Resets the view.
	/// </summary>
	public void ResetView()
	{
		// Rebuilds the whole popup from the stored hero and slot; it does nothing before one has
		// been stored.
		if(heroInfo != null) {
			SetEquipSelectedPopup(heroInfo, equipPos);
		}
	}

	public void Review()
	{
		if(heroInfo != null) {
 			GoogleAnalyticsLog.GetInstance.EnterHeroEquipment(heroInfo.heroId);
		}
	}

	public void RestoreCountAndBtn()
	{
		owningAmountLabel.text = matManager.GetOwningMaterialCount(equipId).ToString();
		// For an equipped slot the button was already set to Back, so only the owned count is
		// refreshed.
		if(heroInfo != null && heroInfo.equipments[equipPos].isEquiped) {
			return;
		}
		// The button stays blocked unless the item is owned and the hero's level meets the
		// requirement. For example, a level 30 hero with a requirement of 35 stays blocked even
		// when the item is owned.
		int requiredHeroLv = equipBaseInfo.GetRequiredEquipLv(equipId.ToString());
		
		if(heroInfo != null) {
			if(matManager.GetOwningMaterialCount(equipId) > 0) {
				if(heroInfo.level >= requiredHeroLv) {
					itemSeceltViewBtnBlock.SetActive(false);
				} else {
					itemSeceltViewBtnBlock.SetActive(true);
				}
			} else {
				itemSeceltViewBtnBlock.SetActive(true);
			}
			
			itemSeceltViewBtnLabel.SetTextByKey("Hero_Equipment_Equip");
			
			// The NGUI EventDelegate binds to a method by name, and parameters 0 and 1 fill
			// WearEquip's two arguments in order. Replacing the onClick list drops any earlier
			// Back or Wear binding.
			EventDelegate ed = new EventDelegate(this, "WearEquip");
			ed.parameters[0].value = heroInfo;
			ed.parameters[1].value = equipPos;
			
			itemSeceltViewBtn.onClick = new List<EventDelegate>();
			itemSeceltViewBtn.onClick.Add(ed);
		}
	}

	// 장비 장착 상태에서 장비 선택 팝업 오픈.
	public void SetEquipSelectedPopup(CommonHeroInfo _heroInfo, int _equipPos)
	{
		// 장착하기 버튼 Enable
		itemSeceltViewBtn.gameObject.SetActive(true);
		GoogleAnalyticsLog.GetInstance.EnterHeroEquipment(_heroInfo.heroId);

		heroInfo = _heroInfo;
		equipPos = _equipPos;
		equipId = heroInfo.equipments[equipPos].equipId;

		// 현재 지닌 장비 수량을 세팅.
		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, equipBaseInfo.GetIcon(equipId.ToString()), itemIcon);
		itemNameLabel.SetTextByKey(equipBaseInfo.GetName(equipId.ToString()));
		owningAmountLabel.text = matManager.GetOwningMaterialCount(equipId).ToString();
		
		// 장비 기본 능력치 가시화 1.
		CommonStats stats = equipBaseInfo.GetEquipStats(equipId.ToString());
		// Reflection walks every public field of the stats object and unboxes each value as a
		// float. Only values above zero get a row, so labelCount both counts the shown stats and
		// indexes the next free row.
		FieldInfo[] memberInfo = stats.GetType().GetFields();
		
		int labelCount = 0;
		
		foreach(FieldInfo info in memberInfo) {
			float statValue = (float)info.GetValue(stats);
			
			if(statValue > 0f) {
				statLabelStatName[labelCount].SetTextByKey("Common_HeroStatus_" + info.Name);
				
				if(info.Name.Contains("Critical"))
				{
					// Ratio stats are shown as percentages with one decimal; for example, 0.125
					// becomes "12.5%".
					statLabelStatValue[labelCount].text = (statValue * 100f).ToString("0.0") + "%";
				}
				else if(info.Name.Contains("Evasion"))
				{
					statLabelStatValue[labelCount].text = (statValue * 100f).ToString("0.0") + "%";
				}
				else if(info.Name.Contains("AttackSpeed"))
				{
					// Speed and delay values are shown with two decimals; for example, 1.5 becomes
					// "1.50".
					statLabelStatValue[labelCount].text = (statValue).ToString("0.00");
				}
				else if(info.Name.Contains("AttackDelay"))
				{
					statLabelStatValue[labelCount].text = (statValue).ToString("0.00");
				}
				else if(info.Name.Contains("Stiff"))
				{
					// The value is scaled by 100 and floored without a percent sign; for example,
					// 0.257 becomes 25.7, shown as "25".
					statLabelStatValue[labelCount].text = Mathf.FloorToInt(statValue * 100f).ToString();
				}
				else if(info.Name.Contains("Accuracy"))
				{
					statLabelStatValue[labelCount].text = (statValue * 100f).ToString("0.0") + "%";
				}
				else if(info.Name.Contains("PenetrationRatio"))
				{
					statLabelStatValue[labelCount].text = (statValue * 100f).ToString("0.0") + "%";
				}
				else
				{
					statLabelStatValue[labelCount].text = statValue.ToString();
				}
				
				++labelCount;
			}
		}
		
		for(int i = 0; i < statLabelObj.Length; ++i) {
			// Shows only the first labelCount rows. The grid is then told to reposition so the
			// hidden rows leave no gaps.
			statLabelObj[i].SetActive(i < labelCount);
		}
		
		statGrid.repositionNow = true;
		
		// 장비 요구 레벨 가시화.
		int requiredHeroLv = equipBaseInfo.GetRequiredEquipLv(equipId.ToString());
		
		itemRequiredLvLabel.transform.parent.gameObject.SetActive(true);
		itemRequiredLvLabel.text = requiredHeroLv.ToString();

		if(heroInfo != null) {
			if(heroInfo.level >= requiredHeroLv) {
				itemRequiredLvLabel.color = levelFullColor;
			} else {
				itemRequiredLvLabel.color = levelLackColor;
			}
		}
		else {
			itemRequiredLvLabel.color = levelFullColor;
		}

		// Equipped slot: the button becomes Back, which closes the popup. The extra panel is
		// hidden and the main panel sits at defaultPos.
		if(heroInfo.equipments[equipPos].isEquiped) {
			itemSeceltViewBtnBlock.SetActive(false);

			itemSeceltViewBtnLabel.SetTextByKey("Common_Button_Back");
			
			EventDelegate ed = new EventDelegate(this, "CloseUI");

			itemSeceltViewBtn.onClick = new List<EventDelegate>();
			itemSeceltViewBtn.onClick.Add(ed);
			
			equipmentMainPopup.SetActive(true);
			equipmentExtraPopup.SetActive(false);
			equipmentMainPopupCloseBtn.SetActive(true);
			
			equipmentMainPopup.transform.localPosition = defaultPos;
		} else {
			// Owned but unequipped: the extra panel is hidden and the button is blocked only when
			// the level is too low. Not owned: the button is blocked, and the extra panel with the
			// crafting route is shown, which hides the main close button.
			if(matManager.GetOwningMaterialCount(equipId) > 0) {
				equipmentExtraPopup.SetActive(false);
				equipmentMainPopupCloseBtn.SetActive(true);
				if(heroInfo.level >= requiredHeroLv) {
					itemSeceltViewBtnBlock.SetActive(false);
				} else {
					itemSeceltViewBtnBlock.SetActive(true);
				}
			} else {
				itemSeceltViewBtnBlock.SetActive(true);
				equipmentExtraPopup.SetActive(true);
				equipmentMainPopupCloseBtn.SetActive(false);
			}
			
			itemSeceltViewBtnLabel.SetTextByKey("Hero_Equipment_Equip");

			EventDelegate ed = new EventDelegate(this, "WearEquip");
			ed.parameters[0].value = heroInfo;
			ed.parameters[1].value = equipPos;
			
			itemSeceltViewBtn.onClick = new List<EventDelegate>();
			itemSeceltViewBtn.onClick.Add(ed);

			equipmentMainPopup.SetActive(true);

			// activeSelf reflects the branch chosen just above, so the route is built only when
			// the item is not owned.
			if(equipmentExtraPopup.activeSelf) {
				equipmentMainPopup.transform.localPosition = movedPos;
				InitOrder(equipId);
				ViewItem(equipId);
			} else {
				equipmentMainPopup.transform.localPosition = defaultPos;
			}
		}
	}
	
	// 장비 리스트 선택 상태에서 장비 선택 팝업 오픈.
	public void SetEquipSelectPopup(string id)
	{
		// 장착하기 버튼 Disable
		itemSeceltViewBtn.gameObject.SetActive(false);

		// int.Parse throws on an id that is not numeric. The same id string also sets the
		// category, where "01" is handled as equipment and anything else as a material.
		equipId = int.Parse(id);

		// 장비인지 재료인지 판단.
		string eqCategory = ContainerUtil.GetContentsFromItemId(id);

		if(eqCategory == "01") {
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, equipBaseInfo.GetIcon(equipId.ToString()), itemIcon);
			itemNameLabel.SetTextByKey(equipBaseInfo.GetName(equipId.ToString()));
			owningAmountLabel.text = matManager.GetOwningMaterialCount(equipId).ToString();
	
			// 장비 기본 능력치 가시화 1.
			CommonStats stats = equipBaseInfo.GetEquipStats(equipId.ToString());
			FieldInfo[] memberInfo = stats.GetType().GetFields();
			
			int labelCount = 0;
			
			foreach(FieldInfo info in memberInfo) {
				float statValue = (float)info.GetValue(stats);
				
				if(statValue > 0f) {
					statLabelStatName[labelCount].SetTextByKey("Common_HeroStatus_" + info.Name);
					
					// This path formats differently from the hero path: Critical and Evasion are
					// floored whole percentages, so 0.125 shows as "12%", and every other stat is
					// shown raw.
					if(info.Name.Contains("Critical"))
					{
						statLabelStatValue[labelCount].text = Mathf.FloorToInt(statValue * 100f).ToString() + "%";
					}
					else if(info.Name.Contains("Evasion"))
					{
						statLabelStatValue[labelCount].text = Mathf.FloorToInt(statValue * 100f).ToString() + "%";
					}
					else
					{
						statLabelStatValue[labelCount].text = statValue.ToString();
					}
					
					++labelCount;
				}
			}
			
			for(int i = 0; i < statLabelObj.Length; ++i) {
				statLabelObj[i].SetActive(i < labelCount);
			}
			
			statGrid.repositionNow = true;
			
			// 장비 요구 레벨 가시화.
			int requiredHeroLv = equipBaseInfo.GetRequiredEquipLv(equipId.ToString());
			
			itemRequiredLvLabel.transform.parent.gameObject.SetActive(true);
			itemRequiredLvLabel.text = requiredHeroLv.ToString();
			
			// heroInfo here is whatever the last SetEquipSelectedPopup stored. When it is null,
			// the level is always shown in the full color.
			if(heroInfo != null) {
				if(heroInfo.level >= requiredHeroLv) {
					itemRequiredLvLabel.color = levelFullColor;
				} else {
					itemRequiredLvLabel.color = levelLackColor;
				}
			}
			else {
				itemRequiredLvLabel.color = levelFullColor;
			}
		}
		else {
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, matBaseInfo.GetIcon(equipId.ToString()), itemIcon);
			itemNameLabel.SetTextByKey(matBaseInfo.GetName(equipId.ToString()));
			owningAmountLabel.text = matManager.GetOwningMaterialCount(equipId).ToString();
			
			// Materials have no stats or level requirement, so every stat row and the
			// required-level group are hidden.
			for(int i = 0; i < statLabelObj.Length; ++i) {
				statLabelObj[i].SetActive(false);
			}

			itemRequiredLvLabel.transform.parent.gameObject.SetActive(false);
		}
			
		// This path always shows the extra panel and starts a fresh route from the selected item.
		equipmentMainPopup.SetActive(true);
		equipmentExtraPopup.SetActive(true);

		equipmentMainPopupCloseBtn.SetActive(false);

		equipmentMainPopup.transform.localPosition = movedPos;

		InitOrder(equipId);
		ViewItem(equipId);
	}

	/// <summary>
	/// 캐릭터의 주머니 옆 장비 버튼 클릭 시, 기본적인 임시 아이템 옵션 초기화.
	/// </summary>
	/// <param name="equipId">Equip identifier.</param>
	private void InitOrder(int equipId)
	{
		// Every previous route entry is destroyed immediately rather than at the end of the frame,
		// before the list is cleared and the root entry is added.
		for(int i = 0; i < itemOrderList.Count; ++i) {
			DestroyImmediate(itemOrderList[i]);
		}
		itemOrderList.Clear();

		GameObject item = Instantiate(OrderListItem, Vector3.zero, Quaternion.identity) as GameObject;

		item.transform.SetParent(OrderListGrid.transform);
		item.transform.localScale = Vector3.one;
		
		item.SetActive(true);
		
		UIButton orderButton = item.GetComponent<UIButton>();
		// Includes inactive children and takes the first texture found.
		UITexture orderTexture = item.GetComponentsInChildren<UITexture>(true)[0];
		
		// Clicking an entry first shows that item's info, then trims every entry after it.
		EventDelegate notCheckedColor = new EventDelegate(this, "ViewItem");
		notCheckedColor.parameters[0].value = equipId;
		
		EventDelegate removeItem = new EventDelegate(this, "RemoveOrder");
		removeItem.parameters[0].value = item;
		
		orderButton.onClick = new List<EventDelegate>();
		orderButton.onClick.Add(notCheckedColor);
		orderButton.onClick.Add(removeItem);

		// 장비인지 재료인지 판단.
		string eqCategory = ContainerUtil.GetContentsFromItemId(equipId.ToString());

		if(eqCategory == "01") {
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, 
			                                                         equipBaseInfo.GetIcon(equipId.ToString()),
			                                                         orderTexture);
		} else {
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, 
			                                                         matBaseInfo.GetIcon(equipId.ToString()),
			                                                         orderTexture);
		}
		
		itemOrderList.Add(item);

		OrderListGrid.repositionNow = true;
	}
	
	/// <summary>
	/// 조합 경로 목록에 화살표와 아이템 추가.
	/// </summary>
	/// <param name="matId">아이템 ID.</param>
	public void AddOrder(int matId)
	{
		// Each call appends an arrow followed by an item, so items sit at even indexes and arrows
		// at odd ones.
		GameObject arrow = Instantiate(OrderListArrow, Vector3.zero, Quaternion.identity) as GameObject;
		GameObject item = Instantiate(OrderListItem, Vector3.zero, Quaternion.identity) as GameObject;

		arrow.transform.SetParent(OrderListGrid.transform);
		item.transform.SetParent(OrderListGrid.transform);
		arrow.transform.localScale = Vector3.one;
		item.transform.localScale = Vector3.one;
		
		arrow.SetActive(true);
		item.SetActive(true);

		UIButton orderButton = item.GetComponent<UIButton>();
		UITexture orderTexture = item.GetComponentInChildren<UITexture>();

		EventDelegate notCheckedColor = new EventDelegate(this, "ViewItem");
		notCheckedColor.parameters[0].value = matId;

		EventDelegate removeItem = new EventDelegate(this, "RemoveOrder");
		removeItem.parameters[0].value = item;

		orderButton.onClick = new List<EventDelegate>();
		orderButton.onClick.Add(notCheckedColor);
		orderButton.onClick.Add(removeItem);

		// 장비인지 재료인지 판단.
		string eqCategory = ContainerUtil.GetContentsFromItemId(matId.ToString());

		if(eqCategory == "01") {
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, 
			                                                         equipBaseInfo.GetIcon(matId.ToString()),
			                                                         orderTexture);
		} else {
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, 
			                                                         matBaseInfo.GetIcon(matId.ToString()),
			                                                         orderTexture);
		}

		itemOrderList.Add(arrow);
		itemOrderList.Add(item);

		OrderListGrid.repositionNow = true;
	}

	private void RemoveOrder(GameObject pivot)
	{
		// For example, with [root, arrow, A, arrow, B], clicking A at index 2 destroys indexes 3
		// and 4 and leaves [root, arrow, A]; clicking root leaves only root. If the entry is not
		// found, the index is -1 and every entry is removed.
		int pivotIndex = itemOrderList.FindIndex(go => go == pivot);

		for(int i = pivotIndex + 1; i < itemOrderList.Count; ++i) {
			DestroyImmediate(itemOrderList[i]);
		}
		itemOrderList.RemoveRange(pivotIndex + 1, itemOrderList.Count - (pivotIndex + 1));

		OrderListGrid.repositionNow = true;
	}

	/// <summary>
	/// 선택된 장비의 조합 관련 정보 표시.
	/// </summary>
	/// <param name="matId">장비 ID.</param>
	public void ViewItem(int matId)
	{
		// Craftable items get the craft tab, which receives this popup; all others get the
		// acquisition route tab. Each branch only hides the other tab.
		if(equipCraftInfo.IsCraftable(matId.ToString())) {
			ViewCraftTab(matId);
			materialRouteTab.gameObject.SetActive(false);
		}
		else {
			ViewRouteTab(matId);
			equipCraftTab.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// 장비 조합 팝업 내 조합 재료 탭의 정보 표시.
	/// </summary>
	/// <param name="matId">장비 ID.</param>
	private void ViewCraftTab(int matId)
	{
		equipCraftTab.SetCraftView(matId, this);
	}

	/// <summary>
	/// 장비 조합 팝업 내 입수 경로 탭의 정보 표시.
	/// </summary>
	/// <param name="matId">장비 ID.</param>
	private void ViewRouteTab(int matId)
	{
		materialRouteTab.SetRouteView(matId);
	}

	/// <summary>
	/// 장비 장착.
	/// </summary>
	/// <param name="_heroInfo">CommonHeroInfo</param>
	/// <param name="_equipPos">Equip position.</param>
	private void WearEquip(CommonHeroInfo _heroInfo, int _equipPos)
	{
		// The id, level check and ownership check use the stored heroInfo and equipPos fields. The
		// parameters are only passed on to HeroManager.WearEquipment.
		int equipId = heroInfo.equipments[equipPos].equipId;
		
		// Not owned shows a need-material popup, and a level that is too low shows a level-limit
		// popup. Only when both checks pass does it play the sound, equip the item and close the
		// view.
		if(matManager.GetOwningMaterialCount(equipId) > 0) {
			if(heroInfo.level >= equipBaseInfo.GetRequiredEquipLv(equipId.ToString())) {

				DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Equipmnet");

				HeroManager.GetInstance.WearEquipment(_heroInfo, _equipPos);
			
				GetComponent<UIView>().CloseUI();
			} else {
				PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Equipment_EquipLevelLimit", "Common_Button_Cancel");
				Debug.Log("Wear Equip Fail => hero level lack");
			}
		} else {
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Equipment_NeedMaterial", "Common_Button_Confirm");
		}
	}

	/// <summary>
	/// 팝업 끄기.
	/// </summary>
	public void CloseUI()
	{
		// Target of the Back button binding made for equipped slots.
		GetComponent<UIView>().CloseUI();
	}
}
