/*
 * Lays out the arena shop from a hidden template tile. On the first open it clones one
 * ArenaMarketItemBox per arena goods ID and initialises each. Later opens only call ResetBox on
 * the tiles already built.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using LitJson;
using TELRIVIO;

public class ArenaMarketUI : MonoBehaviour {
	[SerializeField]
	private ArenaMarketItemBox goodsBox;
	
	/// <summary>
	/// Stays null until the first SettingGoods; that null check decides between building and
	/// refreshing.
	/// </summary>
	private List<ArenaMarketItemBox> goodsList;
	
	public void OpenUI( ) {
		
		SettingGoods();
	}
	
	private void SettingGoods()
	{
		MarketInfo goodsInfo = Singleton<MarketInfo>.GetInstance;
		string[] goodsIDS = goodsInfo.GetMarketGoods_IDS(MarketInfo.MarketType.arena);
		MarketManager marketManager = MonoSingletonWithCreate<MarketManager>.GetInstance;


		if (goodsList == null)
		{
			goodsList = new List<ArenaMarketItemBox>();

			for(int i = 0; i < goodsIDS.Length; i++)
			{
				ArenaMarketItemBox newGoodsBox = GameObject.Instantiate(goodsBox) as ArenaMarketItemBox;
				newGoodsBox.name = goodsIDS[i];
				newGoodsBox.transform.parent = goodsBox.transform.parent;
				// Tiles sit 300 units apart along x under the template's parent, e.g. the third
				// tile (i = 2) is at x = 600.
				newGoodsBox.transform.localPosition = new Vector3(300 * i, 0, 0);
				newGoodsBox.transform.localScale = Vector3.one;
				// The clone must be activated because Awake hides the template it was copied from.
				newGoodsBox.gameObject.SetActive(true);
				
				newGoodsBox.SetItemBox(goodsIDS[i]);
				
				goodsList.Add(newGoodsBox);
			}
		}
		else 
		{
			// The refresh path reuses the tiles built on the first open and does not re-read the
			// goods ID list.
			foreach( ArenaMarketItemBox newGoodsBox in goodsList )
			{
				newGoodsBox.ResetBox();
			}
		}		
	}
	
	private void Awake()
	{
		// Hides the template so only the clones are visible.
		goodsBox.gameObject.SetActive(false);
        UIView view = GetComponent<UIView>();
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

    private void OnDestroy()
    {
        goodsList = null;
    }
}
