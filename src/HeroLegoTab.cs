/*
 * Shows one hero's weapon icon and name, and opens the weapon view for that hero. SetLegoTab must
 * run before OpenLegoView, because OpenLegoView passes the hero it stored to the view.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using TELRIVIO;

public class HeroLegoTab : MonoBehaviour {

    TELRIVIO.CommonHeroInfo heroInfo;

    [SerializeField]
    private UITexture icon;

    [SerializeField]
    private SJLabel nameLabel;
    
    public void SetLegoTab(CommonHeroInfo _heroInfo) {
        heroInfo = _heroInfo;
        IconLoader.GetInstance.LoadIcon(IconLoader.ICON.LEGO_WEAPON, heroInfo.heroId.ToString(), icon);
        // The name is a locale key built from the hero id, not a name field on the hero.
        nameLabel.SetTextByKey("Character_Weapon_" + heroInfo.heroId.ToString());
    }
    public void OpenLegoView() {
        GameObject lego_view = ViewContainer.GetViewUI(UIView.BaseViewName.lego_view);
        lego_view.SetActive(true);
        lego_view.SetActive(false);
        lego_view.GetComponent<UIView>().OpenUI();
        lego_view.GetComponent<LegoView>().SetView(heroInfo);
    }
}
