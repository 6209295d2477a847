/*
 * Shows the recipe for one craftable item and runs the craft. SetCraftView fills in the result
 * name and icon, one slot per required material with owned and needed counts, and the gold cost.
 * It also wires the material and craft buttons and decides whether crafting is blocked.
 * CraftMaterial checks gold and materials, raises the touch block and starts CraftAnimation, which
 * flies icon copies toward the result, plays the glows and asks MaterialManager.CraftEquip to
 * craft. The completion callback re-runs SetCraftView with the stored matId and popup, which
 * lowers the touch block and restores the selection popup's count and button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TELRIVIO;

public class EquipmentCraftTab : MonoBehaviour 
{
	[SerializeField]
	private SJLabel itemNameLabel;

	[SerializeField]
	private UITexture resultIcon;

	[SerializeField]
	private GameObject[] materials;

	[SerializeField]
	private UILabel[] owningMaterialLabels;

	[SerializeField]
	private UILabel[] requiredMaterialLabels;

	[SerializeField]
	private UITexture[] materialTextures;

	[SerializeField]
	private UIButton[] materialButtons;

	[SerializeField]
	private UIGrid materialsGrid;

	[SerializeField]
	private GameObject[] lines;

	[SerializeField]
	private UIButton craftBtn;
	[SerializeField]
	private GameObject craftBtnBlock;

	[SerializeField]
	private UILabel craftGoldRequired;

	[SerializeField]
	private MoveAnimation glowAni1;
	[SerializeField]
	private MoveAnimation glowAni2;

	[SerializeField]
	private GameObject touchBlock;

	/// <summary>
	/// Owner popup passed in by SetCraftView; material clicks are forwarded to it.
	/// </summary>
	private EquipSelectPopup equipPopup;

	/// <summary>
	/// Item being crafted; kept so the craft button and the post-craft refresh act on the same
	/// item.
	/// </summary>
	private int matId;

	/// <summary>
	/// True only when every required material is owned in at least the needed amount; recomputed on
	/// each SetCraftView and read by CraftMaterial.
	/// </summary>
	private bool craftable;

	private MaterialBaseInfo matInfo
	{
		get { return Singleton<MaterialBaseInfo>.GetInstance; }
	}

	private EquipmentBaseInfo equipInfo
	{
		get { return Singleton<EquipmentBaseInfo>.GetInstance; }
	}

	private EquipmentCraftInfo craftInfo
	{
		get { return Singleton<EquipmentCraftInfo>.GetInstance; }
	}

	private MaterialManager matManager
	{
		get { return Singleton<MaterialManager>.GetInstance; }
	}

	public void SetCraftView(int _matId, EquipSelectPopup _equipPopup) 
	{
		// Cleared here because the post-craft refresh also comes through this method, which ends
		// the input lock raised in CraftMaterial.
		touchBlock.SetActive(false);

		equipPopup = _equipPopup;

		matId = _matId;

		// A content code of "01" takes the name and icon from the equipment tables, and any other
		// code uses the material tables; each ingredient below is split the same way.
		if(ContainerUtil.GetContentsFromItemId(matId.ToString()) == "01")
		{
			itemNameLabel.SetTextByKey(equipInfo.GetName(matId.ToString()));
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, equipInfo.GetIcon(matId.ToString()), resultIcon);
		}
		else 
		{
			itemNameLabel.SetTextByKey(matInfo.GetName(matId.ToString()));
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, matInfo.GetIcon(matId.ToString()), resultIcon);
		}

		// Each entry is a pair: index 0 is the ingredient id and index 1 is the count needed.
		List<int[]> req = craftInfo.GetRequiredMaterial(matId.ToString());

		craftable = true;

		for(int i=0; i<materials.Length; ++i) 
		{
			// Slots beyond the recipe length are hidden. Example: owning 2 of a needed 5 shows "2"
			// and "/5" and sets craftable to false.
			if(i<req.Count) 
			{
				materials[i].SetActive(true);
				int owning = matManager.GetOwningMaterialCount(req[i][0]);
				int required = req[i][1];
				owningMaterialLabels[i].text = owning.ToString();
				requiredMaterialLabels[i].text = "/" + required.ToString();

				if(owning < required) 
				{
					craftable = false;
				}

				if(ContainerUtil.GetContentsFromItemId(req[i][0].ToString()) == "01")
				{
					MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, equipInfo.GetIcon(req[i][0].ToString()), materialTextures[i]);
				}
				else 
				{
					MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, matInfo.GetIcon(req[i][0].ToString()), materialTextures[i]);
				}

				// NGUI binds the handler by method name, so renaming OnMaterialClick breaks this;
				// parameters[0] carries the ingredient id into its int argument.
				EventDelegate onCraftMaterialClick = new EventDelegate(this, "OnMaterialClick");
				onCraftMaterialClick.parameters[0].value = req[i][0];

				// Replacing the list rather than adding to it keeps repeated SetCraftView calls
				// from stacking handlers.
				materialButtons[i].onClick = new List<EventDelegate>();
				materialButtons[i].onClick.Add(onCraftMaterialClick);
			}
			else 
			{
				materials[i].SetActive(false);
			}
		}

		// Only the line at index req.Count-1 is shown, e.g. three ingredients enable lines[2];
		// with no ingredients no index matches.
		for(int i=0; i<lines.Length; ++i) 
		{
			lines[i].SetActive(i==req.Count-1);
		}


		craftGoldRequired.text = craftInfo.GetRequireGold(matId.ToString());

		// The block covers the button when gold is short, whatever the materials; otherwise it
		// follows craftable. Example: a cost of "500" with 300 gold blocks even when all materials
		// are owned.
		if(int.Parse(craftInfo.GetRequireGold(matId.ToString())) > MonoSingletonWithCreate<PlayerContext>.GetInstance.Gold)
		{
			craftBtnBlock.SetActive(true);
		}
		else 
		{
			craftBtnBlock.SetActive(!craftable);
		}
		craftBtn.onClick = new List<EventDelegate>();
		craftBtn.onClick.Add(new EventDelegate(this, "CraftMaterial"));

		gameObject.SetActive(true);

		// Reposition runs after activation so the grid lays out only the slots left active.
		materialsGrid.Reposition();
	}

	public void OnMaterialClick(int matId) 
	{
		equipPopup.AddOrder(matId);
		equipPopup.ViewItem(matId);
	}

	public void CraftMaterial() 
	{
		// A true result from RequireGoldPopup ends the attempt before the material check.
		if (PopupContainer.GetPopupUI (UIView.OverlayViewName.popup_ui).GetComponent<PopupUI> ().RequireGoldPopup (int.Parse (Singleton<EquipmentCraftInfo>.GetInstance.GetRequireGold (matId.ToString ()))))
						return;

		if (!craftable) {
			PopupContainer.GetPopupUI (UIView.OverlayViewName.popup_ui).GetComponent<PopupUI> ().SetPopup ("Hero_Equipment_NeedMaterial", "Common_Button_Confirm");
				return;
		}

		// Blocks further touches until the refresh after crafting turns the block off.
		touchBlock.SetActive(true);

		StartCoroutine(CraftAnimation());
	}

	/// <summary>
	/// Refresh passed to CraftEquip as its completion callback; it reuses the stored item and
	/// popup, then restores the selection popup's count and button.
	/// </summary>
	private void SetCraftView() 
	{
		SetCraftView(matId, equipPopup);

		GameObject equipSlcObj = PopupContainer.GetPopupUI(UIView.OverlayViewName.equip_selected);
			
		equipSlcObj.GetComponent<EquipSelectPopup>().RestoreCountAndBtn();
    }

    /// <summary>
    /// Runs the full animation from the inspector menu, including the CraftEquip call, with no gold
    /// or material checks.
    /// </summary>
    [ContextMenu("Test")]
    public void Test()
    {
        StartCoroutine(CraftAnimation());
    }

	private IEnumerator CraftAnimation() 
	{
        List<GameObject> copied = new List<GameObject>();
        List<MoveAnimation> anis = new List<MoveAnimation>();
        for (int i = 0; i < materials.Length; i++)
        {
            if (materials[i].activeSelf)
            {
				// Only active slots, meaning ingredients of the current recipe, get a flying copy
				// of their Icon child.
				GameObject toInstantiate = materials[i].transform.FindChildRecursively("Icon").gameObject;

                GameObject go = Instantiate(toInstantiate, Vector3.zero, Quaternion.identity) as GameObject;
                go.transform.SetParent(materialsGrid.transform);
                // Each copy goes under the grid at the slot's local position and scale, then moves
                // from there to (0, 115, 0).
                go.transform.localPosition = materials[i].transform.localPosition;
                go.transform.localScale = materials[i].transform.localScale;
                MoveAnimation moveAni = go.GetComponent<MoveAnimation>();
                anis.Add(moveAni);
                copied.Add(go);

                moveAni.minPos = go.transform.localPosition;
                moveAni.maxPos = new Vector3(0f, 115f, 0f);
            }
        }

        // One frame passes before the animations start, after the copies are set up.
        yield return null;
		
		anis.ForEach(ani => 
		{
			ani.StartAnimation();
		});

		// The copies are hidden and destroyed after 0.3 seconds, then the glow effects start.
		yield return new WaitForSeconds(0.3f);

        copied.ForEach(go => 
		{
			go.SetActive(false);
		});
		
        copied.ForEach(go => 
		{
			DestroyImmediate(go);
		});

        glowAni1.StartAnimation();
        glowAni2.StartAnimation();

		// Crafting is requested only after the fly-in; SetCraftView is the callback that redraws
		// the counts.
		Singleton<MaterialManager>.GetInstance.CraftEquip(matId, SetCraftView);

        anis.Clear();
        copied.Clear();
    }
}
