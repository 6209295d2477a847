/*
 * A reward box in the shop's result view. It starts closed; when tapped it plays a sound and an
 * open effect, waits, and then reveals the reward icon. SetRewardData stores the reward JSON and
 * type, loads the icon, and chooses normal or special decoration. onClick starts DoClickEffect,
 * with only one run at a time. A hero reward opens the summon popup and fires
 * onMarketNewItemBoxClick only after that popup ends; a material reward fires the event straight
 * away. OnDisable puts the box back to its closed state so it can be reused.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using LitJson;
using UnityEngine;
using TELRIVIO;

public class MarketNewItemBox : MonoBehaviour
{
    public delegate void onMarketNewItemBox(MarketNewItemBox box);
    /// <summary>
    /// Raised with this box once its reward has been revealed.
    /// </summary>
    public event onMarketNewItemBox onMarketNewItemBoxClick;

    /// <summary>
    /// The child objects below are found by path in Init, which runs on the first SetRewardData.
    /// </summary>
    GameObject Icon;
    UITexture IconTex;
    UILabel IconLabel;
    GameObject Box;
    GameObject OpenEffect;

    JsonData Data;
    RewardPopup.RewardType RewardType;
    GameObject BgEffect0;
    GameObject BgEffect1;
    GameObject Box0;
    GameObject Box1;
    float WaitTime;
    string SoundFileName;
    /// <summary>
    /// Non-null while a reveal is running; onClick ignores taps until it is cleared.
    /// </summary>
    Coroutine ClickEffect;

    /// <summary>
    /// Set through SetWaiting. Taps are ignored while it is true.
    /// </summary>
    bool Wait;

    void Init()
    {
        Icon = transform.Find("Icon").gameObject;
        IconTex = Icon.transform.Find("Texture").GetComponent<UITexture>();
        IconLabel = Icon.transform.Find("count").GetComponent<UILabel>();
        Box = transform.Find("Box").gameObject;
        OpenEffect = transform.Find("Sprite_Effect").gameObject;

        BgEffect0 = transform.Find("BgEffect/Sprite_BgEffect02").gameObject;
        BgEffect1 = transform.Find("BgEffect/Sprite_BgEffect01").gameObject;
        Box0 = transform.Find("Box/Sprite_Box01").gameObject;
        Box1 = transform.Find("Box/Sprite_Box02").gameObject;
    }

    void OnDisable()
    {
        // Unity stops a component's coroutines when it is disabled, so the handle is cleared here
        // so it is not left pointing at a stopped reveal.
        ClickEffect = null;
        OpenEffect.SetActive(false);
        Box.SetActive(true);
        Icon.SetActive(false);
    }

    public void SetRewardData(JsonData data, RewardPopup.RewardType rewardType, float waitTime)
    {
        // Icon is null only before Init, so the lookups run once.
        if (Icon == null)
        {
            Init();
        }

        Data = data;
        RewardType = rewardType;
        WaitTime = waitTime;

        switch (rewardType)
        {
            case RewardPopup.RewardType.hero:
                // For heroes the reward data is the bare hero ID.
                int id = (int)data;
                MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(id.ToString()), IconTex);
                IconTex.gameObject.SetActive(true);
                IconLabel.gameObject.SetActive(false);
                SetDecoration(true);
                break;
            case RewardPopup.RewardType.material:
                // The "base" item ID decides the icon set: content code "01" uses equipment icons
                // and anything else uses material icons.
                string idStr = data.GetField("base").ToString();
                if (ContainerUtil.GetContentsFromItemId(idStr) == "01")
                {
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, Singleton<EquipmentBaseInfo>.GetInstance.GetIcon(idStr), IconTex);
                }
                else
                {
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, Singleton<MaterialBaseInfo>.GetInstance.GetIcon(idStr), IconTex);
                }

                IconTex.gameObject.SetActive(true);
                int v = (int)data.GetField("amount");
                // The count label is shown only for an amount above zero.
                IconLabel.gameObject.SetActive(v > 0);
                if (IconLabel.gameObject.activeSelf)
                {
                    IconLabel.text = data.GetField("amount").ToString();
                }
                SetDecoration(idStr);
                break;
        }

    }

    /// <summary>
    /// true selects the special background, box sprite and sound; false selects the normal ones.
    /// </summary>
    void SetDecoration(bool adv)
    {
        BgEffect0.SetActive(!adv);
        BgEffect1.SetActive(adv);
        Box0.SetActive(!adv);
        Box1.SetActive(adv);

        if (adv)
        {
            SoundFileName = "UI_box_touch_special";
        }
        else
        {
            SoundFileName = "UI_box_touch_normal";
        }
    }

    /// <summary>
    /// Material ("04") is always special. Equipment ("01"/"02") is special only at tier 6 or
    /// higher, so tier 5 is normal. Other codes are normal. If the tier fails to parse, TryParse
    /// leaves tier at 0, so equipment falls back to normal.
    /// </summary>
    void SetDecoration(string id)
    {
        string contentStr = ContainerUtil.GetContentsFromItemId(id);
        string tierStr = ContainerUtil.GetTierFromItemId(id);
        int tier;

        if (!int.TryParse(tierStr, out tier))
            Debug.LogError("Failed to parse tier");

        switch (contentStr)
        {
            // Material
            case "04":
                SetDecoration(true);
                break;

            // Equip
            case "01":
            case "02":
                if (tier >= 6)
                    SetDecoration(true);
                else
                    SetDecoration(false);
                break;

            // Jewel
            // Gold
            // Exp
            // Heart
            case "00":
            case "03":
            case "05":
            default:
                SetDecoration(false);
                break;
        }
    }

    public void onClick()
    {
        // Ignored while waiting, while a reveal is running, or once the box is already open.
        if (Wait || ClickEffect != null || Box.activeSelf == false)
        {
            return;
        }

        ClickEffect = StartCoroutine(DoClickEffect());
    }

    IEnumerator DoClickEffect()
    {
        if (!string.IsNullOrEmpty(SoundFileName))
        {
            MasterAudio.PlaySound(SoundFileName);
        }
        OpenEffect.SetActive(true);

        // WaitTime comes from SetRewardData and lets the open effect play before the reveal.
        yield return new WaitForSeconds(WaitTime);

        Box.SetActive(false);
        Icon.SetActive(true);

        if (RewardType == RewardPopup.RewardType.hero)
        {
            var go = PopupContainer.GetPopupUI(UIView.OverlayViewName.summon_hero);
            int heroId = (int)Data;
            var heroInfo = Singleton<HeroManager>.GetInstance.GetAcquiredHeroById(heroId);
            // OnEndSummon is the end callback, so the click event waits for the summon view to
            // finish.
            go.GetComponent<SummonHero>().SetSummonCharacter(heroInfo, new EventDelegate(OnEndSummon));
            go.GetComponent<UIView>().OpenUI();
        }
        else
        {
            if (onMarketNewItemBoxClick != null)
            {
                onMarketNewItemBoxClick(this);
            }
        }

        // A hidden Box still blocks further taps after this handle is cleared.
        ClickEffect = null;
    }

    void OnEndSummon()
    {
        if (onMarketNewItemBoxClick != null)
        {
            onMarketNewItemBoxClick(this);
        }
    }

    public void SetWaiting(bool wait)
    {
        Wait = wait;
    }
}
