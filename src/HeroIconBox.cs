/*
 * Drives one hero icon widget built from NGUI sprites, labels and grids. Each entry point sets the
 * promote-based frame, loads the character icon into the texture and sets the element sprite. It
 * then shows or hides the optional sections: stars, equipment slots, level, evolution-material bar
 * and HP bar. The CommonHeroInfo overload follows its options list, the string overload shows only
 * level and stars when they are nonzero, and ReleaseIcon hides every section. Hide paths
 * null-check their widgets, so a prefab may omit them, but a requested section needs its fields
 * assigned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TELRIVIO;

public class HeroIconBox : MonoBehaviour {
    [SerializeField] UISprite baseSprite;
    [SerializeField] UITexture iconTexture;
    [SerializeField] UISprite elementSprite;

    [SerializeField] GameObject equipsParent;
    /// <summary>
    /// One sprite per slot, indexed in step with heroInfo.baseHeroInfo.equipments, so that array
    /// needs at least equips.Length entries.
    /// </summary>
    [SerializeField] UISprite[] equips;
    [SerializeField] UIGrid starsGrid;
    [SerializeField] GameObject[] stars;

    /// <summary>
    /// Grid of hpInterval copies used as dividers over hpB, whose width sets their spacing.
    /// </summary>
    [SerializeField] UIGrid hpBarGrid;
    [SerializeField] UIWidget hpB;
    [SerializeField] GameObject hpInterval;

    /// <summary>
    /// Shown and hidden through its parent object, so the label's container toggles as a whole.
    /// </summary>
    [SerializeField] UILabel levelLabel;

    [SerializeField] UIProgressBar matPercent;
    [SerializeField] UILabel matPercentLabel;

    /// <summary>
    /// Editor context-menu check: builds a sample hero with six equipment entries and mixed
    /// equipped flags, then renders it with every option, so GetAvailableEquips must return at
    /// least six ids.
    /// </summary>
    [ContextMenu("Test")]
    public void Test() {
        int[] equipments = Singleton<TELRIVIO.HeroManager>.GetInstance.GetAvailableEquips("322103100", 0);
        BaseEquipInfo[] equipInfo = {
            new BaseEquipInfo(equipments[0], false), 
            new BaseEquipInfo(equipments[1], true),
            new BaseEquipInfo(equipments[2], false),
            new BaseEquipInfo(equipments[3], true),
            new BaseEquipInfo(equipments[4], true),
            new BaseEquipInfo(equipments[5], false),
        };
        BaseHeroInfo baseInfo = new BaseHeroInfo(322103100, 4, 2, 0, 8, new int[] {1, 0, 0, 0}, equipInfo, new string[]{}, 0);
        CommonHeroInfo info = new CommonHeroInfo(baseInfo, CommonHeroInfo.HeroStatus.acquired);

        SetHeroIcon(info, new List<HeroIconBox.IconBoxOption>() {
            HeroIconBox.IconBoxOption.basic, HeroIconBox.IconBoxOption.equip, HeroIconBox.IconBoxOption.evol, HeroIconBox.IconBoxOption.evolMat, HeroIconBox.IconBoxOption.hp, HeroIconBox.IconBoxOption.level, HeroIconBox.IconBoxOption.element });
    }


    public void SetHeroIcon(CommonHeroInfo heroInfo, List<IconBoxOption> options) {
        baseSprite.spriteName = GetSpriteName(heroInfo.promote);
        // The icon name is looked up from the hero id and handed to IconLoader together with the
        // target texture.
        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(heroInfo.heroId.ToString()), iconTexture);
        elementSprite.spriteName = "Hero_StatType_" + Singleton<IOCharacterBaseInfo>.GetInstance.GetStat(heroInfo.heroId.ToString());

        // Stars
        if(options.Contains(IconBoxOption.evol)) {
            starsGrid.gameObject.SetActive(true);
            for(int i=0; i<stars.Length; ++i) {
                // E.g. evolution 3 with five stars: indices 0 to 2 show and 3 and 4 hide;
                // Reposition then re-lays out the grid.
                stars[i].SetActive((i < heroInfo.evolution) ? true : false);
            }
            starsGrid.Reposition();
        }
        else if(stars != null) {
            for(int i=0; i<stars.Length; ++i) {
                stars[i].SetActive(false);
            }
        }

        // Equips
        if(options.Contains(IconBoxOption.equip)) {
            equipsParent.SetActive(true);
            for(int i=0; i<equips.Length; ++i) {
                // Slot i takes the On or Off sprite from equipment i's isEquiped flag.
                if(heroInfo.baseHeroInfo.equipments[i].isEquiped)
                    equips[i].spriteName = "ReN_HeroIcon_Equip_On";
                else
                    equips[i].spriteName = "ReN_HeroIcon_Equip_Off";
            }
        }
        else if(equipsParent != null)
            equipsParent.SetActive(false);

        // Level
        if(options.Contains(IconBoxOption.level)) {
            levelLabel.transform.parent.gameObject.SetActive(true);
            levelLabel.text = heroInfo.level.ToString();
        }
        else if(levelLabel != null)
            levelLabel.transform.parent.gameObject.SetActive(false);

        // Evol materials
        if(options.Contains(IconBoxOption.evolMat)) {
            matPercent.gameObject.SetActive(true);
            matPercentLabel.gameObject.SetActive(true);
            // At the evolution cap the label reads "max" and the bar is full instead of showing
            // counts.
            if(heroInfo.evolution == Singleton<TELRIVIO.GeneralInfo>.GetInstance.GetCharacterEvolutionMax()) {
                matPercentLabel.text = "max";
                matPercent.value = 1;
            }
            else {
                // E.g. 12 owned of 30 required shows "12/30", and the bar takes materialPercent.
                matPercentLabel.text = heroInfo.owningMaterialCount.ToString() + "/" + heroInfo.requiredMaterialCount.ToString();
                matPercent.value = heroInfo.materialPercent;
            }
        }
        else {
            if(matPercent != null)
                matPercent.gameObject.SetActive(false);
            if(matPercentLabel != null)
                matPercentLabel.gameObject.SetActive(false);
        }

        // Hp
        if(options.Contains(IconBoxOption.hp)) {
            hpBarGrid.transform.parent.gameObject.SetActive(true);
            hpBarGrid.gameObject.SetActive(true);
            hpB.gameObject.SetActive(true);

            // One segment per full 700 HP: Hp 2500 floors to 3 segments.
            int heroHp = Mathf.FloorToInt(heroInfo.heroStats.Hp / 700f);
            // Bar width split evenly across the HP segments.
            float intervalWidth = (float)hpB.width / heroHp;

            // Old dividers are destroyed first, walking backwards because DestroyImmediate removes
            // each child at once and shifts later indices, so a reused icon doesn't pile up
            // dividers.
            for(int c = hpBarGrid.transform.childCount - 1; c >= 0; --c) {
                GameObject.DestroyImmediate(hpBarGrid.transform.GetChild(c).gameObject);
            }
            // N segments need N-1 dividers: with 3 segments and an hpB width of 120, two dividers
            // are made and cellWidth becomes 40.
            for(int i=0; i<heroHp-1; ++i) {
                GameObject obj = Instantiate(hpInterval, Vector3.zero, Quaternion.identity) as GameObject;
                obj.transform.SetParent(hpBarGrid.transform);
                // Position and scale are reset after parenting so each clone matches the grid's
                // local space.
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localScale = Vector3.one;
                obj.SetActive(true);
            }

            hpBarGrid.cellWidth = intervalWidth;
            hpBarGrid.repositionNow = true;
        }
        else {
            if(hpBarGrid != null)
                hpBarGrid.gameObject.SetActive(false);
            if(hpB != null)
                hpB.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the level only when level is nonzero and stars only when evol is nonzero, so the
    /// defaults hide both; equipment, material and HP sections are always hidden.
    /// </summary>
    public void SetHeroIcon(string heroId, int promote, int level = 0, int evol = 0) {
        baseSprite.spriteName = GetSpriteName(promote);
        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(heroId), iconTexture);
        elementSprite.spriteName = "Hero_StatType_" + Singleton<IOCharacterBaseInfo>.GetInstance.GetStat(heroId.ToString());

        // level
        if(level != 0) {
            levelLabel.transform.parent.gameObject.SetActive(true);
            levelLabel.text = level.ToString();
        }
        else if(levelLabel != null)
            levelLabel.transform.parent.gameObject.SetActive(false);

        // evol
        if(evol != 0) {
            starsGrid.gameObject.SetActive(true);
            // All stars are cleared before the first evol are turned on, e.g. evol 2 shows stars 0
            // and 1.
            for(int i=0; i<stars.Length; ++i)
                stars[i].SetActive(false);
            for(int i = 0; i < stars.Length; ++i) {
                stars[i].SetActive((i < evol) ? true : false);
            }
            starsGrid.Reposition();
        }
        else if(stars != null) {
            for(int i=0; i<stars.Length; ++i)
                stars[i].SetActive(false);
        }

        // 아이콘 옵션
        if(equipsParent != null)
            equipsParent.SetActive(false);
        if(matPercent != null)
            matPercent.gameObject.SetActive(false);
        if(matPercentLabel != null)
            matPercentLabel.gameObject.SetActive(false);

        if(hpBarGrid != null)
            hpBarGrid.gameObject.SetActive(false);
        if(hpB != null)
            hpB.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the icon to its empty state: promote-0 frame, no texture, no element sprite and
    /// every optional section hidden; only the three base widgets are used without null checks.
    /// </summary>
    public void ReleaseIcon() {
        baseSprite.spriteName = GetSpriteName(0);
        iconTexture.mainTexture = null;
        elementSprite.spriteName = null;

        // level
        if(levelLabel != null)
            levelLabel.transform.parent.gameObject.SetActive(false);

        // star
        if(stars != null) {
            for(int i = 0; i < stars.Length; ++i) {
                stars[i].SetActive(false);
            }
        }

        // 아이콘 옵션
        if(equipsParent != null)
            equipsParent.SetActive(false);
        if(matPercent != null)
            matPercent.gameObject.SetActive(false);
        if(matPercentLabel != null)
            matPercentLabel.gameObject.SetActive(false);

        if(hpBarGrid != null)
            hpBarGrid.gameObject.SetActive(false);
        if(hpB != null)
            hpB.gameObject.SetActive(false);
    }

    void SetIcon(Texture tex) {
        iconTexture.mainTexture = tex;
    }

    /// <summary>
    /// Drops the texture reference when the widget is destroyed.
    /// </summary>
    void OnDestroy() {
        iconTexture.mainTexture = null;
    }


    #region 유틸
    /// <summary>
    /// E.g. promote 3 gives "ReN_HeroBox_3"; ReleaseIcon uses 0 for the empty frame.
    /// </summary>
    public static string GetSpriteName(int promote) {
        return "ReN_HeroBox_" + promote.ToString();
    }
    #endregion


    /// <summary>
    /// SetHeroIcon checks hp, equip, evol, evolMat and level; basic and element are not consulted,
    /// since frame, icon and element sprite are always set.
    /// </summary>
    public enum IconBoxOption {
        hp, equip, evol, evolMat, level, basic, element
    };
}
