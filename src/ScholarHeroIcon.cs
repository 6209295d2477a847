/*
 * Shows one hero in the scholar list. An acquired hero uses its own data with the given options.
 * Any other hero gets the block overlay and an icon built from its id, two zero arguments and its
 * base initial grade.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScholarHeroIcon : MonoBehaviour
{
    [SerializeField]
    private HeroIconBox heroIcon;
    [SerializeField]
    private GameObject block;

    public void SetHeroIcon(TELRIVIO.CommonHeroInfo heroInfo, List<HeroIconBox.IconBoxOption> options)
    {
        bool isAcquired = Singleton<TELRIVIO.HeroManager>.GetInstance.acquiredHeroes.Contains(heroInfo);
        block.SetActive(!isAcquired);
        if (isAcquired)
        {
            heroIcon.SetHeroIcon(heroInfo, options);
        }
        else
        {
            int initGrade = Singleton<IOCharacterBaseInfo>.GetInstance.GetInitGrade(heroInfo.heroId.ToString());
            heroIcon.SetHeroIcon(heroInfo.heroId.ToString(), 0, 0, initGrade);
        }
    }
}
