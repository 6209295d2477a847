/*
 * Lists the stages where an item can be obtained and lets the player jump to one. SetRouteView
 * shows the item name and fills one slot per stage on the item's route with a name, a colour and a
 * click handler. It shows the no-route notice when the route is empty. OnStageClick opens the
 * stage info popup for a cleared stage and stores the item as the target item, or shows a notice
 * when the stage has not been cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;

public class MaterialRouteTab : MonoBehaviour
{
	[SerializeField]
	private SJLabel itemNameLabel;

	[SerializeField]
	private GameObject[] stageObjs;

	[SerializeField]
	private Color enterableStageColor;
	[SerializeField]
	private Color unenterableStageColor;

	[SerializeField]
	private UIWidget[] stageColors;

	[SerializeField]
	private SJLabel[] stageNames;

	[SerializeField]
	private UIButton[] stageBtns;

	[SerializeField]
	private GameObject[] openSprites;

	[SerializeField]
	private BtnSpriteOn[] btnSpriteOns;
	[SerializeField]
	private GameObject noRoute;

	private int matId;

	private MaterialBaseInfo matInfo 
	{
		get { return Singleton<MaterialBaseInfo>.GetInstance; }
	}

	private EquipmentBaseInfo equipInfo 
	{
		get { return Singleton<EquipmentBaseInfo>.GetInstance; }
	}

	private MaterialNavigationInfo naviInfo 
	{
		get { return Singleton<MaterialNavigationInfo>.GetInstance; }
	}

	private StageBaseInfo stageBaseInfo 
	{
		get { return Singleton<StageBaseInfo>.GetInstance; }
	}

	public void SetRouteView(int _matId) 
	{
		matId = _matId;

		if(ContainerUtil.GetContentsFromItemId(matId.ToString()) == "01")
		{
			itemNameLabel.SetTextByKey(equipInfo.GetName(matId.ToString()));
		}
		else 
		{
			itemNameLabel.SetTextByKey(matInfo.GetName(matId.ToString()));
		}

		// Stage ids for the item; slots past the route's length are hidden.
		List<int> route = naviInfo.GetMaterialRoute(matId.ToString());

		for(int i=0; i<stageObjs.Length; ++i) 
		{
			if(i<route.Count) 
			{
				stageNames[i].SetTextByKey(stageBaseInfo.GetName(route[i].ToString()));

				// NGUI calls OnStageClick by name, passing the stage id and the item id as a
				// string.
				EventDelegate onTargetItemClick = new EventDelegate(this, "OnStageClick");
				onTargetItemClick.parameters[0].value = route[i];
				onTargetItemClick.parameters[1].value = matId.ToString();

				stageBtns[i].onClick = new List<EventDelegate>();
				stageBtns[i].onClick.Add(onTargetItemClick);

				stageObjs[i].SetActive(true);

				PlayRecords playRecords = MonoSingletonWithCreate<PlayRecords>.GetInstance;
				// Only stages that are enterable and cleared at least once get the enterable
				// colour and the open sprite as the button's default object; the rest get the
				// unenterable colour and no default object.
				if(playRecords.IsEnterableStage(route[i].ToString()))
				{
					if(playRecords.GetStageClearCount(route[i].ToString()) == 0)
					{
						stageColors[i].color = unenterableStageColor;
						openSprites[i].SetActive(false);
						btnSpriteOns[i].defaultObj = new GameObject[0];
					}
					else 
					{
						stageColors[i].color = enterableStageColor;
						openSprites[i].SetActive(true);
						btnSpriteOns[i].defaultObj = new GameObject[]{openSprites[i]};
					}
				}
				else
				{
					stageColors[i].color = unenterableStageColor;

					openSprites[i].SetActive(false);
					btnSpriteOns[i].defaultObj = new GameObject[0];
				}
			}
			else 
			{
				stageObjs[i].SetActive(false);
			}
		}

		noRoute.SetActive(route.Count == 0);

		gameObject.SetActive(true);
	}
	
	//스테이지 클릭했을 때 작동
	public void OnStageClick(int stageId, string targetItem) 
	{
		// Stages failing CheckEnterableStage get no response here.
		if(MonoSingletonWithCreate<PlayRecords>.GetInstance.CheckEnterableStage(stageId.ToString()))
		{
			if(MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(stageId.ToString()) == 0)
			{
				PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Stage_Required_Direct", "Common_Button_Confirm");
			}
			else 
			{
				Singleton<TargetItemHolder>.GetInstance.TargetItem = targetItem;

				GameObject popupObj = PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home);
				popupObj.GetComponent<StageInfoUI>().SetStageInfo(stageId, null);
				popupObj.GetComponent<UIView>().OpenUI();

			}
		}
	}
}
