/*
 * Keeps the scrollable grid of LegoBrickContainer items, one per brick id from MaterialManager,
 * filtered by a tab that matches characters 1–2 of each id. LoadBrick creates containers lazily
 * and caches them by id. RealSetTab filters and sorts the ids, then shows, orders and hides the
 * containers, and Reposition lays out the grid. On the promote and fusion views, a tab change that
 * conflicts with the chosen item asks for confirmation before switching. AddItem, SubItem and
 * GetCount are the entry points LegoBrick uses to keep counts in step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LegoBrickList : MonoBehaviour
{
	/// <summary>
	/// Tab values run backwards: cell1 is 5 and cell5 is 1. The value, formatted as two digits, is
	/// what ids are matched against.
	/// </summary>
	public enum BrickTab{cell1 = 5, cell2 = 4, cell3 = 3, cell4 = 2, cell5 = 1}

	[UnityEngine.SerializeField]
	private LegoView legoView;

	[UnityEngine.SerializeField]
	private UIGrid grid;

	[UnityEngine.SerializeField]
	private GameObject brickContainer;

	[UnityEngine.SerializeField]
	private UIScrollView scrollView;

	[UnityEngine.SerializeField]
	private UIButton[] tabButtons;

	[UnityEngine.SerializeField]
	private GameObject[] tabButtonsOn;
	[UnityEngine.SerializeField]
	private GameObject[] tabButtonsOff;

	public BrickTab currTab;

	private System.Collections.Generic.IComparer<string> normal;
	private System.Collections.Generic.IComparer<string> reverse;

	Dictionary <string, LegoBrickContainer> legoDic = new Dictionary<string, LegoBrickContainer>();
	System.Collections.Generic.List<string> showingList;

	System.Collections.Generic.List<string> originalList;

	void Awake()
	{
		for(int i = 0; i < tabButtons.Length; i++)
		{
			EventDelegate e = new EventDelegate(this, "SetTab");
			// Button i gets tab value i+1, so the first button selects cell5 (value 1).
			e.parameters[0].value = (BrickTab)(i+1);
			tabButtons[i].onClick = new List<EventDelegate>();
			tabButtons[i].onClick.Add(e);
		}
		normal = new NoramlBrickCmp();
		reverse = new ReverseBrickCmp();
	}

	void OnEnable()
	{
		originalList = Singleton<TELRIVIO.MaterialManager>.GetInstance.GetLegoList();
		SetTab(BrickTab.cell5);
	}

	public void SetViewType()
	{
		switch(legoView.legoTab)
		{
		case LegoView.LegoTab.fusion:
			originalList.Sort(normal);
			showingList.Sort(normal);
			// Fusion keeps only ids whose character at index 6 is '3'. The filter runs after
			// sorting, so the sorted order is kept.
			showingList = showingList.FindAll (id => id.Substring(6, 1) == "3");
			break;
		case LegoView.LegoTab.promote:
			originalList.Sort(reverse);
			showingList.Sort(reverse);
			break;
		default:
			originalList.Sort(normal);
			showingList.Sort(normal);
			break;
		}
		
	}

	public void SetTab(BrickTab tab, bool reposition = false)
	{
		switch(legoView.legoTab)
		{
		case LegoView.LegoTab.promote:
			// In promote, a tab whose value is above the main item's grade needs confirmation. The
			// popup's callbacks run RealSetTab with the same arguments and then the tab's
			// OnChangeView.
			if(legoView.promoteTab.mainSetted && (int)tab > legoView.promoteTab.mainItemGrade)
			{
				EventDelegate e1 = new EventDelegate(this, "RealSetTab");
				e1.parameters[0].value = tab;
				e1.parameters[1].value = reposition;

				EventDelegate e2 = new EventDelegate(legoView.promoteTab, "OnChangeView");

				PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
				popup.SetPopup("Hero_Lego_LegoPromoteCoditionGrade", "Common_Button_Confirm", new List<EventDelegate>(){e1, e2});
				return;
			}
			break;
		case LegoView.LegoTab.fusion:
			if(legoView.fusionTab.matSelected && (int)tab != legoView.fusionTab.matGrade)
			{
				EventDelegate e1 = new EventDelegate(this, "RealSetTab");
				e1.parameters[0].value = tab;
				e1.parameters[1].value = reposition;

				EventDelegate e2 = new EventDelegate(legoView.fusionTab, "OnChangeView");

				PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
				popup.SetPopup("Hero_Lego_LegoFusionCoditionGrade", "Common_Button_Confirm", new List<EventDelegate>(){e1, e2});
				return;
			}
			break;
		default:
			break;
		}

		RealSetTab(tab, reposition);
	}

	void RealSetTab(BrickTab tab, bool reposition = false)
	{
		var sTab = ((int)tab).ToString("00");
		// Tab value 3 becomes "03" and matches ids whose characters 1–2 are "03".
		showingList = originalList.FindAll (id => id.Substring(1, 2) == sTab);
		SetViewType();

		for(int i = 0; i < originalList.Count; i++)
		{
			var listItem = LoadBrick(originalList[i], false);
			// Each shown item is moved to first sibling in turn, so shown items end up ahead of
			// hidden ones, in reverse of originalList order.
			if(showingList.Contains(originalList[i]))
			{
				listItem.transform.SetAsFirstSibling();
				listItem.gameObject.SetActive(true);
			}
			else
			{
				listItem.gameObject.SetActive(false);
			}
		}

		for(int i = 1; i < 6; i++)
		{
			if(i == (int)tab)
			{
				tabButtonsOn[i-1].SetActive(true);
				tabButtonsOff[i-1].SetActive(false);
			}
			else
			{
				tabButtonsOn[i-1].SetActive(false);
				tabButtonsOff[i-1].SetActive(true);
			}
			
		}

		if(currTab != tab || reposition)
		{
			currTab = tab;
			Reposition();
		}
	}

	LegoBrickContainer LoadBrick(string id, bool reposition)
	{
		LegoBrickContainer container = null;
		if(!legoDic.TryGetValue(id, out container))
		{
			GameObject cm = (GameObject)Instantiate(brickContainer.gameObject, Vector3.one, Quaternion.identity);
			container = cm.GetComponent<LegoBrickContainer>();
			container.SetInfo(Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(id));
			legoDic.Add(id, container);
			cm.transform.SetParent(grid.transform);
			cm.transform.localScale = Vector3.one;
			cm.SetActive(false);
			cm.name = id;

			if(reposition)
				Reposition();
		}

		return container;
	}

	void Reposition()
	{
		// Coroutines need an active object. Otherwise the grid is flagged to reposition and the
		// scroll view is reset at once.
		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(IReposition());
		}
		else
		{
			grid.repositionNow = true;
			scrollView.ResetPosition();
		}
	}

	IEnumerator IReposition()
	{
		// Waits for one frame end before the grid layout and another before resetting the scroll
		// view, so the reset sees the new layout.
		yield return new WaitForEndOfFrame();
		grid.Reposition();
		yield return new WaitForEndOfFrame();
		scrollView.ResetPosition();
	}

	public void AddItem(string id, int count)
	{
		var card = LoadBrick(id, true);
		card.AddCount(count);
	}

	public void SubItem(string id, int count)
	{
		var card = LoadBrick(id, true);
		card.SubCount(count);
	}

	public void Refresh()
	{
		foreach(var pair in legoDic)
		{
			pair.Value.Refresh();
		}
		Reposition();
	}

	public int GetCount(string id)
	{
		var item = LoadBrick(id, true);
		return item.owningCount;
	}
}

/// <summary>
/// Orders ids by fixed character fields. When string.Compare returns 1 on characters 1–2 (for
/// example "03" against "01"), lhs comes first. Ties go to index 6, where -1 puts lhs first, then
/// to index 5, where 1 puts lhs first, and finally to index 7, which is compared directly. Any
/// other result returns 1.
/// </summary>
public class NoramlBrickCmp : System.Collections.Generic.IComparer <string>
{
	public int Compare(string lhs, string rhs)
	{
		int ret = string.Compare(lhs.Substring(1, 2), rhs.Substring(1, 2));

		if(ret == 1)
			return -1;
		
		if(ret == 0)
		{
			int ret1 = string.Compare(lhs.Substring(6, 1), rhs.Substring(6, 1));
			
			if(ret1 == -1)
				return -1;
			
			if(ret1 == 0)
			{
				int ret2 = string.Compare(lhs.Substring(5, 1), rhs.Substring(5, 1));
				
				if(ret2 == 1)
					return -1;
				
				if(ret2 == 0)
					return string.Compare(lhs.Substring(7, 1), rhs.Substring(7, 1));
				
				return 1;
			}
			
			return 1;
		}
		
		return 1;
	}
}

/// <summary>
/// Same as NoramlBrickCmp except at index 6, where a result of 1 puts lhs first.
/// </summary>
public class ReverseBrickCmp : System.Collections.Generic.IComparer<string>
{
	public int Compare(string lhs, string rhs)
	{
		int ret = string.Compare(lhs.Substring(1, 2), rhs.Substring(1, 2));
		
		if(ret == 1)
			return -1;
		
		if(ret == 0)
		{
			int ret1 = string.Compare(lhs.Substring(6, 1), rhs.Substring(6, 1));
			
			if(ret1 == 1)
				return -1;
			
			if(ret1 == 0)
			{
				int ret2 = string.Compare(lhs.Substring(5, 1), rhs.Substring(5, 1));
				
				if(ret2 == 1)
					return -1;
				
				if(ret2 == 0)
					return string.Compare(lhs.Substring(7, 1), rhs.Substring(7, 1));
				
				return 1;
			}
			
			return 1;
		}
		
		return 1;
	}
}
