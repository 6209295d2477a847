/*
 * Fills one reward row: the item icon and count, a highlight when the item matches the current
 * target item, and an icon for each hero the item matches. Heroes the player has not acquired get
 * a block overlay. If the item has no matching hero, SetList returns false before touching the
 * row.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScholarBattleResultBaseList : MonoBehaviour {

	[SerializeField]
	private UITexture equipIcon;
	[SerializeField]
	private UILabel equipAmount;
	[SerializeField]
	private GameObject highlight;
	
	[SerializeField]
	private UIScrollView scrollView;
	[SerializeField]
	private UIGrid heroGrid;
	[SerializeField]
	private HeroIconBox heroIcon;
	[SerializeField]
	private GameObject heroBlock;

	public bool SetList(int id, int count, int promote){

		List<int> equipableHero = null;
		if ( ScholarEquipmentInfo.GetInstance.HasMatchingHero(id))
		{
			equipableHero = ScholarEquipmentInfo.GetInstance.GetMatchingHero(id);	
		}else{
			return false;
		}

		// Picks the equipment icon when the id's fourth and fifth digits are "01" (for example,
		// 12301 gives "01"); any other value uses the material icon. The id needs at least five
		// digits.
		if (id.ToString().Substring(3, 2) == "01"){
			IconLoader.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, TELRIVIO.EquipmentBaseInfo.GetInstance.GetIcon(id.ToString()), equipIcon);
		}else{
			IconLoader.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, TELRIVIO.MaterialBaseInfo.GetInstance.GetIcon(id.ToString()), equipIcon);
		}
		equipAmount.text = count.ToString();

		// With no target item set, the highlight keeps its prefab state.
		if ( !string.IsNullOrEmpty( TargetItemHolder.GetInstance.TargetItem ) )
			highlight.SetActive(TargetItemHolder.GetInstance.TargetItem == id.ToString());

		for ( int i = 0 ; i < equipableHero.Count ; ++i){
			GameObject heroToUse = UnityEngine.Object.Instantiate(heroIcon.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
			heroToUse.transform.SetParent(heroGrid.transform);
			heroToUse.transform.localScale=heroIcon.transform.localScale;
			heroToUse.GetComponent<HeroIconBox>().SetHeroIcon(equipableHero[i].ToString(), promote , 0, 0);
			
			// Ownership is checked by searching the acquired hero list for the matching hero id.
			if (TELRIVIO.HeroManager.GetInstance.acquiredHeroes.Find(h=>h.heroId==equipableHero[i]) == null ){
				GameObject sellStamp = UnityEngine.Object.Instantiate(heroBlock, Vector3.zero, Quaternion.identity) as GameObject;
				sellStamp.transform.SetParent(heroToUse.transform);
				sellStamp.transform.localScale = Vector3.one;
				sellStamp.SetActive(true);
			}
			heroToUse.SetActive(true);
		}
		// The scroll view is reset after the grid finishes laying out the new icons.
		heroGrid.onReposition = scrollView.ResetPosition;
		heroGrid.repositionNow = true;

		return true;
	}
}
