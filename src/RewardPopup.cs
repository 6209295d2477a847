/*
 * Shows rewards from a JSON payload that holds a "materials" array and a "heroes" array. Exactly
 * one reward uses the single layout, and any other count, zero included, uses the multi layout,
 * which reveals entries one by one in random order. Each reveal plays a sound and loads an icon;
 * for a hero it also opens a summon overlay and waits until the overlay calls SetSummoning(false).
 * During reveals the back panel calls StopAni to skip fades that have not started yet, and after
 * the last reveal it is rewired to CloseUI. The showAnimation and summoning flags are the state
 * shared between the coroutines and the click handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using LitJson;
using UnityEngine;

public class RewardPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject singleReward;
    [SerializeField]
    private GameObject rewardsGO_s;
    [SerializeField]
    private UITexture rewardTex_s;
    [SerializeField]
    private UISprite rewardSpr_s;
    [SerializeField]
    private AlphaAnimation rewardAni_s;
    [SerializeField]
    private UILabel rewardLabel_s;
    [SerializeField]
    private GameObject multiReward;
    [SerializeField]
    private GameObject[] rewardsGO_m;
    [SerializeField]
    private UITexture[] rewardTex_m;
    [SerializeField]
    private UISprite[] rewardSpr_m;
    [SerializeField]
    private AlphaAnimation[] rewardAni_m;
    [SerializeField]
    private UILabel[] rewardLabel_m;
    [SerializeField]
    private UIButton backPanel;

    /// <summary>
    /// StopAni clears this so the AlphaAnimation of rewards not yet revealed is skipped. CloseUI
    /// sets it back to true so the next opening animates again.
    /// </summary>
    private bool showAnimation = true;
    /// <summary>
    /// True while a hero summon overlay is open. The reveal coroutines poll it every frame and
    /// continue only after the overlay's end delegate sets it to false.
    /// </summary>
    private bool summoning = true;

    /// <summary>
    /// Hooks the UIView's open and restore events to the open sound and its close and cache events
    /// to the close sound. It also plays the open sound once immediately on creation.
    /// </summary>
    private void Awake()
    {
        UIView view = GetComponent<UIView>();
        view.onOpenUI += PlayOpenSound;
        view.onRestoreUI += PlayOpenSound;
        view.onCloseUI += PlayCloseSound;
        view.onCacheUI += PlayCloseSound;
        PlayOpenSound();
    }

    private void PlayOpenSound()
    {
        MasterAudio.PlaySound("Sound_Button_Back", 1f, null, 0f, null, false, false);
    }

    private void PlayCloseSound()
    {
        MasterAudio.PlaySound("Sound_Button_Back", 1f, null, 0f, null, false, false);
    }

    /// <summary>
    /// Materials are added before heroes; the multi path shuffles them anyway. With zero rewards
    /// the multi layout shows no slots and only rewires the back panel to close.
    /// </summary>
    public void SetReward(JsonData rewardData)
    {
        // Assigning a new list drops any handler left from an earlier display, so a tap during the
        // reveal only stops the animations.
        backPanel.onClick = new List<EventDelegate>();
        backPanel.onClick.Add(new EventDelegate(this, "StopAni"));

        List<RewardData> rewards = new List<RewardData>();
        // Each material entry keeps its whole JSON object, read later for "base" and "amount".
        // Each hero entry is later read as a bare hero id.
        for (int i = 0; i < ExJsonData.GetField(rewardData, "materials").Count; i++)
        {
            rewards.Add(new RewardData(ExJsonData.GetField(rewardData, "materials")[i], RewardType.material));
        }
        for (int i = 0; i < ExJsonData.GetField(rewardData, "heroes").Count; i++)
        {
            rewards.Add(new RewardData(ExJsonData.GetField(rewardData, "heroes")[i], RewardType.hero));
        }

        if (rewards.Count == 1)
        {
            StartCoroutine(SingleRewardAni(rewards[0]));
        }
        else
        {
            StartCoroutine(MultiRewardAni(rewards));
        }
    }

    /// <summary>
    /// Ordering by a fresh random number per element shuffles the list, so three rewards might show
    /// as hero, material, material. Index i is both the reveal order and the slot in the *_m
    /// arrays, so the reward count must not exceed the number of slots.
    /// </summary>
    private IEnumerator MultiRewardAni(List<RewardData> rewards)
    {
        Initialize_m();
        System.Random rnd = new System.Random();
        rewards = rewards.OrderBy(data => rnd.Next()).ToList();

        int i = 0;
        while (i < rewards.Count)
        {
            // Waiting on each nested coroutine keeps the reveals strictly sequential: the next
            // slot starts only after the previous fade or summon has finished.
            yield return StartCoroutine(ShowMultiReward(rewards[i], i));
            i++;
        }

        // The back panel switches to closing the popup only after the last reveal.
        backPanel.onClick = new List<EventDelegate>();
        backPanel.onClick.Add(new EventDelegate(this, "CloseUI"));
    }

    /// <summary>
    /// Fills the slot at index from one reward. A material reads "base" as the item id and "amount"
    /// for the label, while a hero is found among acquired heroes by parsing the entry's text as an
    /// int and always shows 1.
    /// </summary>
    private IEnumerator ShowMultiReward(RewardData singleReward, int index)
    {
        MasterAudio.PlaySound("Sound_Reward", 1f, null, 0f, null, false, false);
        switch (singleReward.rewardType)
        {
            case RewardType.material:
                {
                    string matId = ExJsonData.GetField(singleReward.rewardData, "base").ToString();
                    if (ContainerUtil.GetContentsFromItemId(matId) == "01")
                    {
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, Singleton<TELRIVIO.EquipmentBaseInfo>.GetInstance.GetIcon(matId), rewardTex_m[index]);
                    }
                    else
                    {
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, Singleton<TELRIVIO.MaterialBaseInfo>.GetInstance.GetIcon(matId), rewardTex_m[index]);
                    }
                    rewardTex_m[index].gameObject.SetActive(true);
                    rewardSpr_m[index].gameObject.SetActive(false);
                    rewardLabel_m[index].text = ExJsonData.GetField(singleReward.rewardData, "amount").ToString();
                    rewardsGO_m[index].SetActive(true);
                    // Once StopAni has run, the slot appears at once without waiting for its fade.
                    if (showAnimation)
                    {
                        yield return StartCoroutine(rewardAni_m[index].Animation());
                    }
                    yield break;
                }
            case RewardType.hero:
                {
                    TELRIVIO.CommonHeroInfo heroInfo = Singleton<TELRIVIO.HeroManager>.GetInstance.GetAcquiredHeroById(int.Parse(singleReward.rewardData.ToString()));
                    rewardsGO_m[index].SetActive(true);
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(heroInfo.heroId.ToString()), rewardTex_m[index]);
                    rewardTex_m[index].gameObject.SetActive(true);
                    rewardSpr_m[index].gameObject.SetActive(false);
                    rewardLabel_m[index].text = "1";

                    // The overlay receives a delegate that calls SetSummoning(false) when it
                    // finishes. Summoning is set to true before the overlay opens so the wait loop
                    // below cannot exit early.
                    GameObject go = PopupContainer.GetPopupUI(UIView.OverlayViewName.summon_hero);
                    EventDelegate endSummon = new EventDelegate(this, "SetSummoning");
                    endSummon.parameters[0].value = false;
                    SetSummoning(true);
                    go.GetComponent<SummonHero>().SetSummonCharacter(heroInfo, endSummon);
                    go.GetComponent<UIView>().OpenUI();
                    // Checks once per frame until the overlay's delegate clears the flag.
                    while (summoning)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    // Sets the flag back to its initial true value.
                    SetSummoning(true);
                    yield break;
                }
            default:
                yield break;
        }
    }

    /// <summary>
    /// Switches to the multi layout and hides every slot, so slots beyond the reward count stay
    /// hidden. A slot becomes visible only when ShowMultiReward fills it.
    /// </summary>
    private void Initialize_m()
    {
        singleReward.SetActive(false);
        multiReward.SetActive(true);
        for (int i = 0; i < rewardsGO_m.Length; i++)
        {
            rewardsGO_m[i].SetActive(false);
        }
    }

    /// <summary>
    /// Handles each type the same way as ShowMultiReward but fills the single slot. Here the hero
    /// id is taken by casting the JsonData to int rather than by parsing its text. After the
    /// reveal, the back panel closes the popup.
    /// </summary>
    private IEnumerator SingleRewardAni(RewardData reward)
    {
        Initialize_s();
        MasterAudio.PlaySound("Sound_Reward", 1f, null, 0f, null, false, false);
        switch (reward.rewardType)
        {
            case RewardType.hero:
                {
                    TELRIVIO.CommonHeroInfo heroInfo = Singleton<TELRIVIO.HeroManager>.GetInstance.GetAcquiredHeroById((int)reward.rewardData);
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(heroInfo.heroId.ToString()), rewardTex_s);
                    rewardTex_s.gameObject.SetActive(true);
                    rewardSpr_s.gameObject.SetActive(false);
                    rewardLabel_s.text = "1";
                    rewardsGO_s.SetActive(true);

                    GameObject go = PopupContainer.GetPopupUI(UIView.OverlayViewName.summon_hero);
                    EventDelegate endSummon = new EventDelegate(this, "SetSummoning");
                    endSummon.parameters[0].value = false;
                    SetSummoning(true);
                    go.GetComponent<SummonHero>().SetSummonCharacter(heroInfo, endSummon);
                    go.GetComponent<UIView>().OpenUI();
                    while (summoning)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    SetSummoning(true);
                    break;
                }
            case RewardType.material:
                {
                    string matId = ExJsonData.GetField(reward.rewardData, "base").ToString();
                    if (ContainerUtil.GetContentsFromItemId(matId) == "01")
                    {
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, Singleton<TELRIVIO.EquipmentBaseInfo>.GetInstance.GetIcon(matId), rewardTex_s);
                    }
                    else
                    {
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, Singleton<TELRIVIO.MaterialBaseInfo>.GetInstance.GetIcon(matId), rewardTex_s);
                    }
                    rewardTex_s.gameObject.SetActive(true);
                    rewardSpr_s.gameObject.SetActive(false);
                    rewardLabel_s.text = ExJsonData.GetField(reward.rewardData, "amount").ToString();
                    rewardsGO_s.SetActive(true);
                    if (showAnimation)
                    {
                        yield return StartCoroutine(rewardAni_s.Animation());
                    }
                    break;
                }
        }

        backPanel.onClick = new List<EventDelegate>();
        backPanel.onClick.Add(new EventDelegate(this, "CloseUI"));
    }

    /// <summary>
    /// Hides the slot until the reward has been filled in, which shows it again.
    /// </summary>
    private void Initialize_s()
    {
        singleReward.SetActive(true);
        multiReward.SetActive(false);
        rewardsGO_s.SetActive(false);
    }

    private void SetSummoning(bool on)
    {
        summoning = on;
    }

    /// <summary>
    /// Resetting showAnimation lets the next display play its fades even if the previous one was
    /// skipped.
    /// </summary>
    public void CloseUI()
    {
        gameObject.GetComponent<UIView>().CloseUI();
        showAnimation = true;
    }

    /// <summary>
    /// Affects only fades that have not started: a running AlphaAnimation or an open summon overlay
    /// is not interrupted.
    /// </summary>
    public void StopAni()
    {
        showAnimation = false;
    }

    public enum RewardType
    {
        material = 0,
        hero = 1,
    }
}
