/*
 * Feeds a custom scroll view with guild mark choices. The view calls GetDataCount, which reloads
 * the background, pattern and symbol lists from the mark info singleton. It then calls
 * GetNextContents for each index; that method instantiates an icon item for the current mode and
 * wires the item's click back to the popup. SetList switches the mode. SetPresetList fills preset
 * entries from JSON, switches to preset mode and refreshes the view. GuildMarkItem holds one icon,
 * its cost display and the callbacks a click fires.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildMarkIconItem : BaseCustomScrollItem {

	public GuildMarkPopup PopupScript;

	/// <summary>
	/// Holds the enum's default value until SetList or SetPresetList is called.
	/// </summary>
	private GuildMarkPopup.MarkMakingType m_MarkType;

	private List< TELRIVIO.IOGuildMarkInfo.BackgroundInfo > BackList;
	private List< TELRIVIO.IOGuildMarkInfo.PatternInfo > PatternList;
	private List< TELRIVIO.IOGuildMarkInfo.SymbolInfo > SymbolList;
	/// <summary>
	/// Only this list is created up front. The other three stay null until GetDataCount calls
	/// InitList, so GetNextContents depends on GetDataCount having run for those modes.
	/// </summary>
	private List< TELRIVIO.IOGuildMarkInfo.GuildMarkInfo > PresetList = new List< TELRIVIO.IOGuildMarkInfo.GuildMarkInfo >();

	private void InitList()
	{
		BackList = Singleton< TELRIVIO.IOGuildMarkInfo >.GetInstance.GetBackgroundList ();
		PatternList = Singleton< TELRIVIO.IOGuildMarkInfo >.GetInstance.GetPatternList ();
		SymbolList = Singleton< TELRIVIO.IOGuildMarkInfo >.GetInstance.GetSymbolList ();
	}

	/// <summary>
	/// Returns null when index is at or past the count for the current mode. For example, with 5
	/// patterns, index 5 returns null.
	/// </summary>
	public override GameObject GetNextContents (int index)
	{
		GameObject go = null;
		GuildMarkItem GuildItem = null;

		switch (m_MarkType) {
		case GuildMarkPopup.MarkMakingType.BACKGROUND :
			if( index >= BackList.Count )
			{
				return null;
			}
			
			go = Instantiate( HomeUILoadManager.GetUIAsset("GuildMarkIconItem"), Vector3.zero, Quaternion.identity) as GameObject;
			go.SetActive(true);
			

			GuildItem = go.GetComponent<GuildMarkItem>();
			
			GuildItem.Id = BackList[index].strID;
			
			// Every background item uses the same icon, "Back", and differs only by the tint
			// copied from BackList.
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.GUILD,"Back",GuildItem.m_IconTexture);
			GuildItem.m_IconTexture.color = BackList[index].color;
			GuildItem.m_IconTexture.alpha = 1;
			GuildItem.m_CostObj.SetActive(false);
			GuildItem.SetUseGold = false;
			GuildItem.itemInfo = new GuildMarkItem.IconItemInfo(PopupScript.ManagmentSelectIcon);
			break;
		case GuildMarkPopup.MarkMakingType.PATTERN :
			if( index >= PatternList.Count )
			{
				return null;
			}	
			go = Instantiate( HomeUILoadManager.GetUIAsset("GuildMarkIconItem"), Vector3.zero, Quaternion.identity) as GameObject;
			go.SetActive(true);
			
			GuildItem = go.GetComponent<GuildMarkItem>();
			
			GuildItem.Id = PatternList[index].strID;
			
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.GUILD,PatternList[index].ImageName,GuildItem.m_IconTexture);
			// Patterns show a gold cost from nGold, and symbols show a carat cost from nCarat.
			// Both set SetUseGold to true, while background and preset items hide the cost.
			GuildItem.m_CostObj.SetActive(true);
			GuildItem.SetCostIcon("Gold");
			GuildItem.SetUseGold = true;
			GuildItem.SetCost = PatternList[index].nGold;
			GuildItem.itemInfo = new GuildMarkItem.IconItemInfo(PopupScript.ManagmentSelectIcon);
			break;
		case GuildMarkPopup .MarkMakingType.SYMBOL :
			if( index >= SymbolList.Count )
			{
				return null;
			}
			
			go = Instantiate( HomeUILoadManager.GetUIAsset("GuildMarkIconItem"), Vector3.zero, Quaternion.identity) as GameObject;
			go.SetActive(true);
			

			GuildItem = go.GetComponent<GuildMarkItem>();
			
			GuildItem.Id = SymbolList[index].strID;
			
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.GUILD,SymbolList[index].ImageName,GuildItem.m_IconTexture);
			GuildItem.m_CostObj.SetActive(true);
			GuildItem.SetCostIcon("Carat");
			GuildItem.SetUseGold = true;
			GuildItem.SetCost = SymbolList[index].nCarat;
			GuildItem.itemInfo = new GuildMarkItem.IconItemInfo(PopupScript.ManagmentSelectIcon);
			break;
		case GuildMarkPopup.MarkMakingType.PRESET :
			if( index >= PresetList.Count )
			{
				return null;
			}

			go = Instantiate( HomeUILoadManager.GetUIAsset("GuildMarkIconItem"), Vector3.zero, Quaternion.identity) as GameObject;
			go.SetActive(true);


			GuildItem = go.GetComponent<GuildMarkItem>();
			string patternImage = Singleton< TELRIVIO.IOGuildMarkInfo >.GetInstance.GetPatternInfo(PresetList[index].PatternID).ImageName;
			string symbolImage = Singleton< TELRIVIO.IOGuildMarkInfo >.GetInstance.GetSymbolInfo(PresetList[index].SymbolID).ImageName;

			GuildItem.m_IconTexture.mainTexture = Singleton<TELRIVIO.GuildMarkGenerator>.GetInstance.MarkGenerate (PresetList[index].BackID, patternImage, symbolImage, false);
			GuildItem.m_CostObj.SetActive(false);
			GuildItem.SetGuildInfo (PresetList [index].BackID, PresetList [index].PatternID, PresetList [index].SymbolID);

			// Preset items clear itemInfo and use presetItmeClick instead. ClickItem then passes
			// the stored back, pattern and symbol ids rather than a single id and texture.
			GuildItem.itemInfo = null;
			GuildItem.presetItmeClick = new GuildMarkItem.PresetItemClick(PopupScript.ManagementSelectPreset);
			break;
		}
		
		// The object is named by its index, so the fourth entry is named "3".
		go.name = index.ToString();

		return go;

	}

	/// <summary>
	/// InitList runs on every count query, so the three catalogue lists are fetched again each time
	/// the view asks for its size. The preset count comes from whatever SetPresetList last stored.
	/// </summary>
	public override int GetDataCount ()
	{
		InitList();
		switch (m_MarkType) {
		case GuildMarkPopup .MarkMakingType.BACKGROUND :
				return BackList.Count;
		case GuildMarkPopup.MarkMakingType.PATTERN :
				return PatternList.Count;
		case GuildMarkPopup .MarkMakingType.SYMBOL :
				return SymbolList.Count;
		case GuildMarkPopup .MarkMakingType.PRESET :
				return PresetList.Count;
		default :
				return 0;
		}
	}

	public void SetList (GuildMarkPopup.MarkMakingType type)
	{
		m_MarkType = type;
	}  

	public GuildMarkPopup.MarkMakingType GetPopupType () {
		return m_MarkType;
	}

	/// <summary>
	/// Each entry must have "background", "pattern" and "symbol" fields. The old presets are
	/// cleared first, so each call replaces the list rather than appending to it.
	/// </summary>
	public void SetPresetList(List<LitJson.JsonData> data){
		PresetList.Clear ();
		m_MarkType = GuildMarkPopup.MarkMakingType.PRESET;
		for (int i = 0; i < data.Count; i++) {
			TELRIVIO.IOGuildMarkInfo.GuildMarkInfo temp;
			temp = new TELRIVIO.IOGuildMarkInfo.GuildMarkInfo ();
			temp.BackID = data[i]["background"].ToString ();
			temp.PatternID = data[i]["pattern"].ToString();
			temp.SymbolID = data[i]["symbol"].ToString();
			PresetList.Add (temp);
		}
		DataUpdate ();
	} 

	public GuildMarkPopup.MarkMakingType GetMarkType () {
		return m_MarkType;
	}

	public void DataUpdate () {
		customScrollView.DataUpdated ();
	}
}

public class GuildMarkItem : MonoBehaviour
{
	public UITexture m_IconTexture;

	public UILabel m_CostLabel;

	public GameObject m_CostObj;

	public UISprite m_CostIcon;

	public delegate void IconItemInfo( string id, UITexture tex );

	public delegate void PresetItemClick(TELRIVIO.IOGuildMarkInfo.GuildMarkInfo markinfo);
	
	public GuildMarkItem.IconItemInfo itemInfo;

	public GuildMarkItem.PresetItemClick presetItmeClick;
	
	private string m_strID;
	
	private int m_nCost;
	
	private bool m_isUseGold;

	/// <summary>
	/// Created together with the item, so a preset click passes a non-null object even before
	/// SetGuildInfo runs; non-preset items never fill it.
	/// </summary>
	private TELRIVIO.IOGuildMarkInfo.GuildMarkInfo guildMarkInfo = new TELRIVIO.IOGuildMarkInfo.GuildMarkInfo();
	
	/// <summary>
	/// Clearing the texture on disable drops the item's icon reference while the item is hidden.
	/// </summary>
	void OnDisable()
	{
		m_IconTexture.mainTexture = null;
	}
	
	public string Id
	{
		get {
			return m_strID;	
		}
		set {
			m_strID = value;
		}
	}

	
	/// <summary>
	/// The value is always kept, but the label is updated only when one is assigned.
	/// </summary>
	public int SetCost
	{
		set {
			m_nCost = value;
			if( m_CostLabel != null )
			{
				m_CostLabel.text = m_nCost.ToString();
			}
		}
		
		get {
			return m_nCost;	
		}
	}
	
	public bool SetUseGold
	{
		set {
			m_isUseGold = value;
		}
	}

	// 길드마크 제작을 위해 선택하기
	public void ClickItem()
	{
		// Both callbacks fire if both are set. Items built by GetNextContents have only one,
		// because Unity does not serialize delegate fields and only the preset case sets
		// presetItmeClick.
		if(itemInfo != null)
		{
			itemInfo.Invoke( m_strID, m_IconTexture );
		}
		if (presetItmeClick != null) {
			presetItmeClick(guildMarkInfo);
		}
	}

	public void SetCostIcon (string iconName) {
		m_CostIcon.spriteName = iconName;
	}

	public void SetGuildInfo (string backId, string patternId, string symbolId) {
		guildMarkInfo.BackID = backId;
		guildMarkInfo.PatternID = patternId;
		guildMarkInfo.SymbolID = symbolId;
	}
}
