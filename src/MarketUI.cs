using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;
using DarkTonic.MasterAudio;

/// <summary>
/// 상점 UI 스크립트
/// </summary>
public class MarketUI : MonoBehaviour {
	/// <summary>
	/// 공지사항
	/// </summary>
	[SerializeField] private UILabel notice;
	/// <summary>
	/// 물품 구매 세부창
	/// </summary>
	[SerializeField] private GameObject detailPopup;
	/// <summary>
	/// 물품 아이템
	/// </summary>
	[SerializeField] private MarketItemBox goodsBox;
	/// <summary>
	/// 물품 리스트
	/// </summary>
	private List<MarketItemBox> goodsList;
	/// <summary>
	/// 물품 리스트의 상점 종류
	/// </summary>
	private MarketInfo.MarketType goodsMarketType;
	
	/// <summary>
	/// 월드맵 이벤트 종류 별 상점정보
	/// </summary>
	public void OpenMarketUI(MarketInfo.MarketType marketType)
	{	
		SettingGoods(marketType);
	}
	
	/// <summary>
	/// 구매 세부차창 닫기
	/// </summary>
	public void CloseDetailPopup()
	{
		detailPopup.SetActive(false);
	}
	
	/// <summary>
	/// 상점 물품정보 셋팅
	/// </summary>
	private void SettingGoods(MarketInfo.MarketType marketType)
	{
		MarketInfo marketInfo = Singleton<TELRIVIO.MarketInfo>.GetInstance;
		string[] goodsIDs = marketInfo.GetMarketGoods_IDS(marketType);
        MarketManager market = MonoSingletonWithCreate<MarketManager>.GetInstance;
		
		if(goodsList != null && goodsMarketType != marketType)
		{
			foreach(MarketItemBox item in goodsList)
			{
				Destroy(item.gameObject);
			}
			goodsList = null;
		}
		//아이템이 미설정 됐을경우
		if(goodsList == null)
		{
			goodsList = new List<MarketItemBox>();
			goodsMarketType = marketType;
			for(int i = 0; i < goodsIDs.Length; i++)
			{
				MarketItemBox box = Instantiate(goodsBox);
				box.name = goodsIDs[i];
				box.transform.parent = goodsBox.transform.parent;
				// Boxes are laid out in a row, 300 units apart: the third box is at x = 600.
				box.transform.localPosition = new Vector3(300 * i, 0, 0);
				box.transform.localScale = Vector3.one;
				box.gameObject.SetActive(true);
				
				box.IniItem(marketType, goodsIDs[i]);		
				goodsList.Add(box);
			}
		}
		else
		{
			foreach(MarketItemBox item in goodsList)
			{
				item.ResetUI();
			}
		}
	}

	#region PrivateMethod
	void Awake()
	{
		detailPopup.SetActive(false);
		// The template box is hidden and only its active copies are shown.
		goodsBox.gameObject.SetActive(false);

		var view = GetComponent<UIView>();
		view.onOpenUI += PlayOpenSound;
		view.onRestoreUI += PlayOpenSound;
		view.onCloseUI += PlayCloseSound;
		view.onCacheUI += PlayCloseSound;

		PlayOpenSound();
	}

	private void PlayOpenSound() {
		MasterAudio.PlaySound("Sound_Button_Back");
	}

	private void PlayCloseSound() {
		MasterAudio.PlaySound("Sound_Button_Back");
	}

	void OnDestroy()
	{
		// The copies are not destroyed here; only the list reference is dropped.
		goodsList = null;
	}
	#endregion
}
