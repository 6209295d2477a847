/*
 * Runs a promote screen where one main brick is chosen, then material bricks are added until their
 * summed promote points reach the main brick's requirement, and a "promote_lego" request is sent.
 * SetMainItem sets the required points and shows current against promoted stats and the gold cost.
 * SetMaterial and RemoveMaterial keep currentPoint, the materials list and the materialIcons slots
 * in step. Bricks placed here go back to brickList through AddItem in RemoveMainItem and
 * ClearMaterials. After a successful request, PromoteAni drops them and adds only the rewarded
 * brick. SetMaterial reads mainItem, so a main brick must be set first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LegoEnhance : MonoBehaviour
{
    [SerializeField] LegoBrickList brickList;

    [SerializeField] UITexture mainIcon;
    [SerializeField] UIGrid matGrid;
    /// <summary>
    /// Fixed pool of slot views; slot i shows materials[i], and slots past materials.Count are kept
    /// inactive.
    /// </summary>
    [SerializeField] LegoEnhanceMat[] materialIcons;
    /// <summary>
    /// First slot's depth; each later slot is placed 3 above the previous one.
    /// </summary>
    [SerializeField] int materialBaseDepth;

    [SerializeField] UILabel PointLabel;
    [SerializeField] UIProgressBar pointBar;

    [SerializeField] UILabel preStat;
    [SerializeField] UILabel postStat;

    [SerializeField] UILabel costLabel;

    [SerializeField] GameObject animationObject;
    [SerializeField] float animationDuration;

    /// <summary>
    /// Active only while the promote animation plays.
    /// </summary>
    [SerializeField] GameObject blockTouch;
     
    private LegoBrickInst mainItem;
    private List<LegoBrickInst> materials;

    /// <summary>
    /// Points the main brick needs, from GetLegoPromotePoint; zero while no main brick is set.
    /// </summary>
    private int requiredPoint;
    /// <summary>
    /// Sum of GetLegoPromotePoint over the current materials, added in SetMaterial and subtracted
    /// in RemoveMaterial.
    /// </summary>
    private int currentPoint;

    public bool mainSetted
    {
        get
        {
            return mainItem != null;
        }
    }
    /// <summary>
    /// Parses the two characters at index 1 of the main brick's Id as an int, or returns 0 with no
    /// main brick; a non-numeric pair throws FormatException.
    /// </summary>
    public int mainItemGrade
    {
        get
        {
            if(mainSetted)
                return int.Parse(mainItem.Id.Substring(1, 2));

            return 0;
        }
    }
    void Awake()
    {
        materials = new List<LegoBrickInst>();
        requiredPoint = 0;
        currentPoint = 0;

        PointLabel.text = string.Empty;
        pointBar.value = 0;

        preStat.text = string.Empty;
        postStat.text = string.Empty;

        costLabel.text = string.Empty;

        // Spreads the configured number of cells over a 470-unit width with the end cells at the
        // edges, so a limit of 5 gives cells 470 / 4 = 117.5 apart.
        matGrid.cellWidth = (470f) / (Singleton<LegoSystemInfo>.GetInstance.GetLegoPromoteCountLimit() - 1);
        matGrid.repositionNow = true;
    }

    /// <summary>
    /// Returns false and shows a popup, without changing state, when the character at index 6 of
    /// the Id is "3". Otherwise it replaces mainItem and fills the point, stat and cost displays.
    /// currentPoint is not reset, so it keeps any points already gathered.
    /// </summary>
    public bool SetMainItem(LegoBrickInst inst)
    {
        if(inst.Id.Substring(6, 1) == "3")
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui)
                .GetComponent<PopupUI>()
                .SetPopup("Hero_Lego_LegoPromoteFullPromote", "Common_Button_Confirm");
            return false;
        }
            mainItem = inst;
        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, inst.Icon, mainIcon);

        requiredPoint = Singleton<LegoSystemInfo>.GetInstance.GetLegoPromotePoint(inst.Id);

        PointLabel.text = "" + currentPoint + " / " + requiredPoint;
        pointBar.value = (float)currentPoint / (float)requiredPoint;

        // Copies the Id with only the digit at index 6 increased by one; for example, a 0 there
        // becomes 1. Ids with "3" at that index never reach here.
        string promoteId = string.Empty;
        for(int i = 0; i < inst.Id.Length; i++)
        {
            if(i == 6)
            {
                promoteId += (int.Parse(inst.Id[i].ToString()) + 1).ToString();
                continue;
            }

            promoteId += inst.Id[i].ToString();
        }
        // The brick at the next level supplies the target stats and decides which stat rows
        // appear.
        LegoBrickInst promoted = Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(promoteId);

        string postStatString = string.Empty;
        string preStatString = string.Empty;

        // For each stat the promoted brick has as non-zero, appends one line to both columns: the
        // current value in grey, the promoted value in green. NGUI colour tags close with [-], and
        // {1,-5} left-aligns the value in five characters.
        if(promoted.LegoStatus.Attack != 0)
        {
            preStatString += string.Format("{0}:[999999FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_Attack"), inst.LegoStatus.GetAvailablStatStrings()["Attack"]);
            postStatString += string.Format("{0}:[00FF00FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_Attack"), promoted.LegoStatus.GetAvailablStatStrings()["Attack"]);
        }
        if (promoted.LegoStatus.Defence != 0)
        {
            preStatString += string.Format("{0}:[999999FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_Defence"), inst.LegoStatus.GetAvailablStatStrings()["Defence"]);
            postStatString += string.Format("{0}:[00FF00FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_Defence"), promoted.LegoStatus.GetAvailablStatStrings()["Defence"]);
        }
        if(promoted.LegoStatus.Hp != 0)
        {
            preStatString += string.Format("{0}:[999999FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_Hp"), inst.LegoStatus.GetAvailablStatStrings()["Hp"]);
            postStatString += string.Format("{0}:[00FF00FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_Hp"), promoted.LegoStatus.GetAvailablStatStrings()["Hp"]);
        }
        if (promoted.LegoStatus.CriticalRate != 0)
        {
            preStatString += string.Format("{0}:[999999FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_CriticalRate"), inst.LegoStatus.GetAvailablStatStrings()["CriticalRate"]);
            postStatString += string.Format("{0}:[00FF00FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_CriticalRate"), promoted.LegoStatus.GetAvailablStatStrings()["CriticalRate"]);
        }
        if(promoted.LegoStatus.ExtraCriticalDamage != 0)
        {
            preStatString += string.Format("{0}:[999999FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_ExtraCriticalDamage"), inst.LegoStatus.GetAvailablStatStrings()["ExtraCriticalDamage"]);
            postStatString += string.Format("{0}:[00FF00FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_ExtraCriticalDamage"), promoted.LegoStatus.GetAvailablStatStrings()["ExtraCriticalDamage"]);
        }
        if(promoted.LegoStatus.Evasion != 0)
        {
            preStatString += string.Format("{0}:[999999FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_Evasion"), inst.LegoStatus.GetAvailablStatStrings()["Evasion"]);
            postStatString += string.Format("{0}:[00FF00FF]{1,-5}[-]\n", Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_HeroStatus_Evasion"), promoted.LegoStatus.GetAvailablStatStrings()["Evasion"]);
        }

        preStat.text = preStatString;
        postStat.text = postStatString;

        // Cost is looked up by the index-1 pair minus one and by the index-6 digit; a brick with
        // "02" and "1" there asks for row 1, column 1.
        costLabel.text = Singleton<LegoSystemInfo>.GetInstance.GetLegoPromoteGold(int.Parse(inst.Id.Substring(1, 2)) - 1, int.Parse(inst.Id.Substring(6, 1))).ToString();
        return true;
    }
    /// <summary>
    /// Returns the main brick and all materials to brickList and clears every display; does nothing
    /// with no main brick. ClearMaterials runs before mainItem is nulled, but it does not read
    /// mainItem.
    /// </summary>
    public void RemoveMainItem()
    {
        if(mainItem != null)
        {
            brickList.AddItem(mainItem.Id, 1);
            mainIcon.mainTexture = null;
            ClearMaterials();
            mainItem = null;

            requiredPoint = 0;
            currentPoint = 0;
            PointLabel.text = string.Empty;
            preStat.text = string.Empty;
            postStat.text = string.Empty;

            pointBar.value = 0;

            costLabel.text = string.Empty;
        }
    }

    public bool SetMaterial(LegoBrickInst inst)
    {
        // The count is capped at the configured limit, which the popup also reports.
        // materialIcons must hold at least this many entries, or the next line throws.
        if(materials.Count >= Singleton<LegoSystemInfo>.GetInstance.GetLegoPromoteCountLimit())
            {
                PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>()
                    .SetPopup("Hero_Lego_LegoPromoteCoditionCount",  new string[] { Singleton<LegoSystemInfo>.GetInstance.GetLegoPromoteCountLimit().ToString() }, "Common_Button_Confirm");

                return false;
            }
        // Once the goal is reached, further materials are refused, although the last accepted one
        // may push currentPoint past requiredPoint.
        if(currentPoint >= requiredPoint)
            {
                PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>()
                    .SetPopup("Hero_Lego_LegoPromoteFullPoint", "Common_Button_Confirm");
                return false;
            }
        // A material whose two-character value at index 1 is higher than the main brick's is
        // refused silently, with no popup.
        if(int.Parse(mainItem.Id.Substring(1, 2)) < int.Parse(inst.Id.Substring(1, 2)))
        {
            return false;
        }


        // The new material takes the next free slot; the third material goes in slot 2 at
        // materialBaseDepth + 6.
        materials.Add(inst);
        materialIcons[materials.Count - 1].gameObject.SetActive(true);
        materialIcons[materials.Count - 1].SetMat(inst, materials.Count - 1, materialBaseDepth + (materials.Count - 1) * 3);

        // The material's own promote point value is added, the same lookup SetMainItem uses for
        // the required total.
        currentPoint += Singleton<LegoSystemInfo>.GetInstance.GetLegoPromotePoint(inst.Id);

        PointLabel.text = "" + currentPoint + " / " + requiredPoint;
        pointBar.value = (float)currentPoint / (float)requiredPoint;


        return true;
    }
    /// <summary>
    /// Does not return the brick to brickList; LegoEnhanceMat.OnClick does that before calling
    /// here. index must be within materials.
    /// </summary>
    public void RemoveMaterial(int index)
    {
        currentPoint -= Singleton<LegoSystemInfo>.GetInstance.GetLegoPromotePoint(materials[index].Id);
        materials.RemoveAt(index);

        // Rebinds every slot from the removed index on, so later materials shift down one slot.
        // For example, with three materials and index 0 removed, slots 0 and 1 show the remaining
        // two and slots from 2 up are hidden.
        for(int i = index; i < materialIcons.Length; i++)
        {
            if(i < materials.Count)
            {
                materialIcons[i].gameObject.SetActive(true);
                materialIcons[i].SetMat(materials[i], i, materialBaseDepth + i * 3);
                continue;
            }

            materialIcons[i].gameObject.SetActive(false);
        }

        PointLabel.text = "" + currentPoint + " / " + requiredPoint;
        pointBar.value = (float)currentPoint / (float)requiredPoint;
    }

    /// <summary>
    /// Hands each material back to brickList before clearing, so no brick is lost when the screen
    /// resets.
    /// </summary>
    void ClearMaterials()
    {
        for(int i = 0; i < materials.Count; i++)
        {
            brickList.AddItem(materials[i].Id, 1);
        }

        materials.Clear();
        for(int i = 0; i < materialIcons.Length; i++)
        {
            materialIcons[i].gameObject.SetActive(false);
        }
    }

    public void RequestPromote()
    {
        if(mainItem == null)
            {
                PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>()
                .SetPopup("Hero_Lego_LegoPromoteNoItem", "Common_Button_Confirm");
                return;
            }
        // Points must have reached the requirement, which SetMaterial only allows to happen by
        // adding materials.
        if(currentPoint < requiredPoint)
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>()
                .SetPopup("Hero_Lego_LegoPromoteCoditionPoint", "Common_Button_Confirm");
            return;
        }

        // Sends {"lego_id": main Id, "cost_materials": [material Ids]}, with each Id parsed to an
        // int, so Ids must be all digits and leading zeros are not sent.
        LitJson.JsonData send = new LitJson.JsonData();
        send["lego_id"] = int.Parse(mainItem.Id);

        LitJson.JsonData materialIds = new LitJson.JsonData();

        for (int i = 0; i < materials.Count; i++)
        {
            materialIds.Add(int.Parse(materials[i].Id));
        }

        send["cost_materials"] = materialIds;

        MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("promote_lego",
            send,
            ResponsePromote,
            OnFail,
            true,
            true);
    }

    /// <summary>
    /// Blocks touch for animationDuration seconds, then resets the screen. Main and material bricks
    /// are not returned to brickList here, because the promote used them up. The brick named in
    /// reward.materials[0].base is added to brickList and shown in the reward popup.
    /// </summary>
    IEnumerator PromoteAni(LitJson.JsonData data)
    {
        blockTouch.SetActive(true);
        animationObject.SetActive(true);
        yield return new WaitForSeconds(animationDuration);
        animationObject.SetActive(false);

        blockTouch.SetActive(false);
        mainIcon.mainTexture = null;
        mainItem = null;
        requiredPoint = 0;
        currentPoint = 0;
        PointLabel.text = string.Empty;
        preStat.text = string.Empty;
        postStat.text = string.Empty;

        pointBar.value = 0;
        costLabel.text = string.Empty;

        materials.Clear();
        for (int i = 0; i < materialIcons.Length; i++)
        {
            materialIcons[i].gameObject.SetActive(false);
        }

        string id = LitJson.ExJsonData.GetField(LitJson.ExJsonData.GetField(LitJson.ExJsonData.GetField(data, "reward"), "materials")[0], "base").ToString();

        brickList.AddItem(id, 1);

        GameObject rewardObj = PopupContainer.GetPopupUI(UIView.OverlayViewName.lego_rewardpop);

        rewardObj.GetComponent<LegoRewardPopup>().SetInfo(Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(id), "Hero_Lego_Promote");
        rewardObj.GetComponent<UIView>().OpenUI();
    }
    /// <summary>
    /// Success callback of "promote_lego"; the UI reset waits inside the coroutine until the
    /// animation ends.
    /// </summary>
    void ResponsePromote(LitJson.JsonData data)
    {
        StartCoroutine(PromoteAni(data));
    }
    /// <summary>
    /// Failure only logs the message; the chosen bricks stay in place so the request can be sent
    /// again.
    /// </summary>
    void OnFail(string msg)
    {
        Debug.Log(msg);
    }

    /// <summary>
    /// True while any brick is held on this screen and would need returning.
    /// </summary>
    public bool modified
    {
        get
        {
            return mainItem != null || materials.Count != 0;
        }
    }
    /// <summary>
    /// Leaving the view returns all held bricks to brickList through RemoveMainItem.
    /// </summary>
    public void OnChangeView()
    {
        RemoveMainItem();
    }
}
