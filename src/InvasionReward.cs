/*
 * Displays one reward cell: a material or equipment icon with its count, a gold or exp sprite with
 * an amount, or an unknown mark when the cell is empty. Owners call InitItem to blank the cell and
 * then one of the Set methods to fill it. Awake blanks it first, so a cell that is never filled
 * shows the unknown mark.
 */
using UnityEngine;

public class InvasionReward : MonoBehaviour 
{
	[SerializeField] private GameObject unknownMark = null;

	[SerializeField] private UISprite        uiSprite   = null;
	[SerializeField] private UITexture       uiTexture  = null;
	[SerializeField] private UILabel         amountLabel= null;

	public void SetMaterial(int materialId, int rewardCount)
	{
		unknownMark.SetActive(false);

		uiTexture.enabled = true;

		string id = materialId.ToString();
        // Item ids whose content code is "01" take their icon from equipment data; every other id
        // is looked up as a material.
        if (ContainerUtil.GetContentsFromItemId(id) == "01")
        {
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, Singleton<TELRIVIO.EquipmentBaseInfo>.GetInstance.GetIcon(id), uiTexture);
        }
        else
        {
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, Singleton<TELRIVIO.MaterialBaseInfo>.GetInstance.GetIcon(id), uiTexture);
        }

		amountLabel.text = rewardCount.ToString();
	}

	public void SetGold(int value)
	{
		unknownMark.SetActive(false);

		uiSprite.enabled = true;
		uiSprite.spriteName = "Gold";
		
		uiTexture.mainTexture = null;

		amountLabel.text = value.ToString();
	}

	public void SetExp(int value)
	{
		unknownMark.SetActive(false);

		uiSprite.enabled = true;
		uiSprite.spriteName = "Exp";
		
		uiTexture.mainTexture = null;

		amountLabel.text = value.ToString();
	}

	public void InitItem()
	{
		// Hides both icon widgets and clears the texture so the previous reward's image does not
		// stay visible.
		unknownMark.SetActive(true);
		uiSprite.enabled = false;
		uiTexture.enabled = false;
		uiTexture.mainTexture = null;
		amountLabel.text = string.Empty;
	}

	void Awake()
	{
		InitItem();		
	}
}
