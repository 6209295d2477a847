/*
 * Represents one deck slot. SetHero links a DecksettingHero card, shows its icon, and copies the
 * card's remaining HP and MP when the card displays them. RemoveHero clears the icon, the link and
 * the remain display. Disabling the slot empties it. Clicking a filled slot calls the card's
 * SelectDeckMember(false).
 */
using UnityEngine;
using System.Collections.Generic;

	public class DeckMember : MonoBehaviour
	{
		[SerializeField] private HeroIconBox heroIconBox;

        [SerializeField]    private HeroRemaininfoUI remainInfo;

		private DecksettingHero linkHeroCard;

		private int starIndex;


		public void SetHero(DecksettingHero herocard)
		{
			linkHeroCard = herocard;
			// Converts evolution to a zero-based index; for example, evolution 1 gives 0.
			starIndex = herocard.heroInfo.evolution - 1;

			heroIconBox.gameObject.SetActive (true);
            heroIconBox.SetHeroIcon(herocard.heroInfo, new List<HeroIconBox.IconBoxOption>()
            {
                HeroIconBox.IconBoxOption.basic,
                HeroIconBox.IconBoxOption.element,
                HeroIconBox.IconBoxOption.evol,
                HeroIconBox.IconBoxOption.level,
            });

            // Remaining HP and MP are copied only while the card's own remain display is active.
            if (herocard.remainInfo.gameObject.activeSelf)
            {
                remainInfo.ActiveUI(true);
                remainInfo.SetUI(herocard.remainInfo.HP, herocard.remainInfo.MP);
            }
		}

		public void RemoveHero()
		{
			heroIconBox.ReleaseIcon ();
			heroIconBox.gameObject.SetActive (false);
			linkHeroCard = null;

            remainInfo.ActiveUI(false);
		}

		private void OnClick()
		{
            // Ignored while the slot is empty or DeckSettingUI.Instance.readytoclick is false.
            if (linkHeroCard != null && DeckSettingUI.Instance.readytoclick)
			    linkHeroCard.SelectDeckMember (false);
		}

		private void Awake()
		{
            remainInfo.ActiveUI(false);
		}

		private void OnDisable()
		{
			RemoveHero ();
		}

		private void OnDestroy()
		{
			
		}
	}
