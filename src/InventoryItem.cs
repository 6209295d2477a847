/*
 * Shows one owned inventory item with its count and sends a click to the screen that matches the
 * item's content code. SetItem stores the id and refreshes at once if the object is active;
 * otherwise the refresh runs in OnEnable when the object next becomes active. An item with no id,
 * or with none owned, hides its own GameObject.
 */
using UnityEngine;

public class InventoryItem : MonoBehaviour 
{
	[SerializeField] private UITexture icon = null;
	[SerializeField] private UILabel   count= null;

	private string   id = null;

	public void SetItem(string _id)
	{
		id = _id;

		// Refreshes immediately because OnEnable does not fire again for an object that is already
		// active.
		if (gameObject.activeInHierarchy == true)
			OnEnable();
	}
	
	private void LoadIcon(Texture tex)
	{
		icon.mainTexture = tex;
	}
	
	void OnEnable()
	{
		if(string.IsNullOrEmpty(id) == false)
		{
			// id must parse as an int; int.Parse throws otherwise.
			int owningcount = Singleton<TELRIVIO.MaterialManager>.GetInstance.GetOwningMaterialCount(int.Parse(id));
			if (owningcount > 0)
			{
				count.text = owningcount.ToString();
                // Same code test as the reward cells: "01" uses equipment icons and every other
                // code uses material icons.
                if (ContainerUtil.GetContentsFromItemId(id) == "01")
                {
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, Singleton<TELRIVIO.EquipmentBaseInfo>.GetInstance.GetIcon(id), icon);
                }
                else
                {
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, Singleton<TELRIVIO.MaterialBaseInfo>.GetInstance.GetIcon(id), icon);
                }
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	void OnDisable()
	{
		// Releases the texture while hidden; OnEnable loads it again.
		icon.mainTexture = null;
	}
	
	public void OnClick()
	{
		// Codes "01" to "03" share the equipment popup, "05" goes to training, and any other code
		// does nothing.
		switch(ContainerUtil.GetContentsFromItemId(id))
		{
		case "00":
			GameObject materialRoute = PopupContainer.GetPopupUI(UIView.OverlayViewName.material_route);
			TELRIVIO.CommonHeroInfo heroInfo = null;
			// For code "00", searches acquired, then unacquired, then available heroes for the
			// first one whose material for the next evolution equals this id.
			heroInfo = Singleton<TELRIVIO.HeroManager>.GetInstance.acquiredHeroes.Find(h => { 
				int requireEvolMaterialID = Singleton<TELRIVIO.CharacterEvolutionInfo>.GetInstance.RequireMaterialID(h.heroId.ToString(), (h.evolution + 1).ToString());
				
				// A zero result for the next evolution falls back to the current evolution's
				// material id, so the hero can still match when the next step has no material.
				if(requireEvolMaterialID != 0)
				{
					return requireEvolMaterialID.ToString() == id;
				}
				else
				{
					return Singleton<TELRIVIO.CharacterEvolutionInfo>.GetInstance.RequireMaterialID(h.heroId.ToString(), h.evolution.ToString()).ToString() == id;
				}
			});
			
			if(heroInfo != null)
			{
				OpenMaterialRoute(heroInfo);
			}
			else
			{
				heroInfo = Singleton<TELRIVIO.HeroManager>.GetInstance.unacquiredHeroes.Find(h => {
					int requireEvolMaterialID = Singleton<TELRIVIO.CharacterEvolutionInfo>.GetInstance.RequireMaterialID(h.heroId.ToString(), (h.evolution + 1).ToString());
					
					if(requireEvolMaterialID != 0)
					{
						return requireEvolMaterialID.ToString() == id;
					}
					else
					{
						return Singleton<TELRIVIO.CharacterEvolutionInfo>.GetInstance.RequireMaterialID(h.heroId.ToString(), h.evolution.ToString()).ToString() == id;
					}
				});
				
				if(heroInfo != null)
				{
					OpenMaterialRoute(heroInfo);
				}
				else
				{
					heroInfo = Singleton<TELRIVIO.HeroManager>.GetInstance.availableHeroes.Find(h => {
						int requireEvolMaterialID = Singleton<TELRIVIO.CharacterEvolutionInfo>.GetInstance.RequireMaterialID(h.heroId.ToString(), (h.evolution + 1).ToString());
						
						if(requireEvolMaterialID != 0)
						{
							return requireEvolMaterialID.ToString() == id;
						}
						else
						{
							return Singleton<TELRIVIO.CharacterEvolutionInfo>.GetInstance.RequireMaterialID(h.heroId.ToString(), h.evolution.ToString()).ToString() == id;
						}
					});
					
					// If no list has a matching hero, the click does nothing.
					if(heroInfo != null)
					{
						OpenMaterialRoute(heroInfo);
					}
				}
			}
			break;
		case "01":
		case "02":
		case "03":
			GameObject equipmentSort = PopupContainer.GetPopupUI(UIView.OverlayViewName.equip_selected);
			equipmentSort.GetComponent<EquipSelectPopup>().SetEquipSelectPopup(id);
			equipmentSort.GetComponent<UIView>().OpenUI();
			break;
		case "05":
            // When training is locked, the click shows the access condition text instead of
            // opening the training view.
            if (!Singleton<TELRIVIO.ContentsLimitManager>.GetInstance.IsAccessableContent("Training"))
            {
                PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopupByRawstring(Singleton<TELRIVIO.ContentsLimitManager>.GetInstance.GetAccessConditionStr("Training"), "Common_Button_Confirm");
            }
            else
            {
                GameObject trainingReform = ViewContainer.GetViewUI(UIView.BaseViewName.training_reform);
                trainingReform.GetComponent<UIView>().OpenUI();
            }
			break;
		default:
			break;
		}
	}
	
	private void OpenMaterialRoute(TELRIVIO.CommonHeroInfo heroInfo)
	{
		GameObject materialRoute = PopupContainer.GetPopupUI(UIView.OverlayViewName.material_route);
		// Opens the popup before filling it with the hero's route.
		materialRoute.GetComponent<UIView>().OpenUI();
		materialRoute.GetComponent<MaterialRouteNavi>().SetMaterialRoute(heroInfo);
	}
}
