using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs a fusion screen where two bricks go into left and right slots. ShowFusionInfo then works
/// out the possible result bricks and their chances for the U, L, R and D positions, and keeps
/// their Ids in U_id, L_id, R_id and D_id. RequestFusion confirms the cost through a popup, whose
/// callback OnRequestFusion sends "fusion_lego". ResponseFusion uses the stored outcome Ids to pick
/// which position to highlight before FusionAnimation adds the result to brickList. Removing a
/// material returns it to brickList, while a completed fusion drops both materials.
/// </summary>
public class LegoFusion : MonoBehaviour
{
    [SerializeField] LegoBrickList brickList;

    [SerializeField] UITexture LeftIcon;
    [SerializeField] UIButton LeftIconBtn;
    [SerializeField] UITexture RightIcon;
    [SerializeField] UIButton RightIconBtn;

    [SerializeField] UITexture U;
    [SerializeField] UITexture L;
    [SerializeField] UITexture R;
    [SerializeField] UITexture D;

    /// <summary>
    /// Overwritten by ShowFusionInfo whenever both slots are filled; ResponseFusion compares the
    /// rewarded stat digit against these.
    /// </summary>
    [SerializeField] string U_id;
    [SerializeField] string L_id;
    [SerializeField] string R_id;
    [SerializeField] string D_id;

    /// <summary>
    /// Active whenever only three outcomes exist, hiding the D position; ResponseFusion reads its
    /// state to decide whether D_id is valid.
    /// </summary>
    [SerializeField] GameObject D_block;

    [SerializeField] UILabel U_prob;
    [SerializeField] UILabel L_prob;
    [SerializeField] UILabel R_prob;
    [SerializeField] UILabel D_prob;

    [SerializeField] GameObject[] startingAnis;
    [SerializeField] GameObject[] selectedHighLights;
    [SerializeField] FillAnimation[] selectingFillAnis;

    [SerializeField] GameObject blockTouch;

    /// <summary>
    /// Index 0 is the left slot and index 1 the right; null means the slot is empty.
    /// </summary>
    LegoBrickInst[] materials = new LegoBrickInst[2];

    void Awake()
    {
        // Clears the outcome display before any material is set.
        ShowFusionInfo();

        // Replaces the inspector click lists so each icon button calls RemoveMaterial by name:
        // true for the left slot, false for the right.
        LeftIconBtn.onClick = new List<EventDelegate>();
        EventDelegate leftDelegate = new EventDelegate(this, "RemoveMaterial");
        leftDelegate.parameters[0].value = true;
        LeftIconBtn.onClick.Add(leftDelegate);
        
        RightIconBtn.onClick = new List<EventDelegate>();
        EventDelegate rightDelegate = new EventDelegate(this, "RemoveMaterial");
        rightDelegate.parameters[0].value = false;
        RightIconBtn.onClick.Add(rightDelegate);
        
    }

    /// <summary>
    /// Refuses bricks with "5" at index 2, and bricks whose index-6 digit differs from the
    /// configured fusion condition for their index-1 pair minus one. Otherwise it fills the left
    /// slot, then the right, and shows a popup when both are full. It returns whether the brick was
    /// taken and refreshes the outcome display on every path.
    /// </summary>
    public bool SetMaterial(LegoBrickInst inst)
    {
        if (inst.Id.Substring(2, 1) == "5")
        {
            // 더 이상 못함 알림
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui)
                .GetComponent<PopupUI>()
                .SetPopup("Hero_Lego_LegoFusionNoMoreFusion", "Common_Button_Confirm");

            ShowFusionInfo();
            return false;
        }

        if (inst.Id.Substring(6, 1) != Singleton<LegoSystemInfo>.GetInstance.GetLegoFusionPromoteCondition(int.Parse(inst.Id.Substring(1, 2)) - 1).ToString())
        {
            ShowFusionInfo();
            return false;
        }

        if (materials[0] == null)
        {
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, inst.Icon, LeftIcon);
            materials[0] = inst;
            ShowFusionInfo();
            return true;
        }
        if (materials[1] == null)
        {
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, inst.Icon, RightIcon);
            materials[1] = inst;
            ShowFusionInfo();
            return true;
        }

        PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui)
            .GetComponent<PopupUI>()
            .SetPopup("Hero_Lego_LegoFusionFullItem", "Common_Button_Confirm");

        ShowFusionInfo();
        return false;
    }
    /// <summary>
    /// Gives the slot's brick back to brickList and empties the slot; an already empty slot is left
    /// alone.
    /// </summary>
    public void RemoveMaterial(bool left)
    {
        if (left)
        {
            if (materials[0] == null)
                return;

            LeftIcon.mainTexture = null;
            brickList.AddItem(materials[0].Id, 1);
            materials[0] = null;
        }
        else
        {
            if (materials[1] == null)
                return;
            RightIcon.mainTexture = null;
            brickList.AddItem(materials[1].Id, 1);
            materials[1] = null;
        }
        ShowFusionInfo();
    }

    /// <summary>
    /// With either slot empty it blanks all four positions. With both filled, the stat digit at
    /// index 5 of each material picks one of three layouts. Same digit among "1", "2" or "3": U is
    /// that stat at the configured chance, and L and R share the rest. Same digit outside that set:
    /// U plus L, R and D for stats 1 to 3, with the rest split in three. Different digits: stats 1,
    /// 2 and 3 at one third each on U, L and R.
    /// </summary>
    public void ShowFusionInfo()
    {
        if(materials[0] == null || materials[1] == null)
        {
            U.mainTexture = null;
            U_prob.gameObject.SetActive(false);
            L.mainTexture = null;
            L_prob.gameObject.SetActive(false);
            R.mainTexture = null;
            R_prob.gameObject.SetActive(false);
            D.mainTexture = null;
            D_block.gameObject.SetActive(true);
            D_prob.gameObject.SetActive(false);
            return;
        }

        List<string> stats = new List<string>() { "1", "2", "3" };
        if (materials[0].Id.Substring(5, 1) == materials[1].Id.Substring(5, 1))
        {
            if(stats.Contains(materials[0].Id.Substring(5, 1)))
            {
                // Chance comes from the left material's index-2 digit. With prob 0.4, U shows
                // "40%" and L and R each show (0.6 / 2) = "30%"; format "00" rounds and pads to
                // two digits.
                float prob = Singleton<LegoFusionInfo>.GetInstance.GetFusionProbability(materials[0].Id.Substring(2, 1));

                U_prob.text = (prob *100f).ToString("00") + "%";
                L_prob.text = ((1f - prob) / 2f * 100f).ToString("00") + "%";
                R_prob.text = ((1f - prob) / 2f * 100f).ToString("00") + "%";
                U_prob.gameObject.SetActive(true);
                L_prob.gameObject.SetActive(true);
                R_prob.gameObject.SetActive(true);
                D_prob.gameObject.SetActive(false);
                D_block.gameObject.SetActive(true);

                // Removing the matched stat leaves the other two for L and R, in ascending order.
                stats.Remove(materials[0].Id.Substring(5, 1));

                U_id = GetNextId(materials[0].Id, materials[0].Id.Substring(5, 1));
                MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(U_id).Icon, U);
                for (int i = 0; i < stats.Count; i++)
                {
                    string id = GetNextId(materials[0].Id, stats[i]);
                    if (i == 0)
                    {
                        L_id = id;
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(id).Icon, L);
                    }
                    else
                    {
                        R_id = id;
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(id).Icon, R);
                    }
                }
            }
            else
            {
                float prob = Singleton<LegoFusionInfo>.GetInstance.GetFusionProbability(materials[0].Id.Substring(2, 1));

                U_prob.text = (prob * 100f).ToString("00") + "%";
                // With prob 0.4 the remaining 0.6 splits into three "20%" outcomes.
                L_prob.text = ((1f - prob) / 3f * 100f).ToString("00") + "%";
                R_prob.text = ((1f - prob) / 3f * 100f).ToString("00") + "%";
                D_prob.text = ((1f - prob) / 3f * 100f).ToString("00") + "%";
                U_prob.gameObject.SetActive(true);
                L_prob.gameObject.SetActive(true);
                R_prob.gameObject.SetActive(true);
                D_prob.gameObject.SetActive(true);
                D_block.gameObject.SetActive(false);

                U_id = GetNextId(materials[0].Id, materials[0].Id.Substring(5, 1));
                MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(U_id).Icon, U);

                for (int i = 0; i < stats.Count; i++)
                {
                    string id = GetNextId(materials[0].Id, stats[i]);

                    switch (i)
                    {
                        case 0:
                            L_id = id;
                            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(id).Icon, L);
                            break;
                        case 1:
                            R_id = id;
                            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(id).Icon, R);
                            break;
                        default:
                            D_id = id;
                            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(id).Icon, D);
                            break;
                    }
                }
            }
        }
        else
        {
            // 100 / 3 is formatted with "00" as "33" for each of the three positions.
            U_prob.text = (100f / 3f).ToString("00") + "%";
            L_prob.text = (100f / 3f).ToString("00") + "%";
            R_prob.text = (100f / 3f).ToString("00") + "%";
            U_prob.gameObject.SetActive(true);
            L_prob.gameObject.SetActive(true);
            R_prob.gameObject.SetActive(true);
            D_prob.gameObject.SetActive(false);

            D_block.gameObject.SetActive(true);
            for (int i = 0; i < stats.Count; i++)
            {
                string id = GetNextId(materials[0].Id, stats[i]);
                switch (i)
                {
                    case 0:
                        U_id = id;
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(id).Icon, U);
                        break;
                    case 1:
                        L_id = id;
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(id).Icon, L);
                        break;
                    default:
                        R_id = id;
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(id).Icon, R);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Builds an 8-character Id: characters 0, 1, 3 and 4 are copied, index 2 is the base digit
    /// plus one, index 5 is stat, and indexes 6 and 7 become "0" and "1". For example, "10213245"
    /// with stat "3" gives "10313301". SetMaterial refuses a "5" at index 2, so the incremented
    /// digit stays single.
    /// </summary>
    string GetNextId(string baseId, string stat)
    {
        string promoteId = string.Empty;
        for (int i = 0; i < 8; i++)
        {
            if (i == 2)
            {
                promoteId += (int.Parse(baseId.Substring(2, 1)) + 1).ToString();
            }
            else if(i == 5)
            {
                promoteId += stat;
            }
            else if( i == 6)
            {
                promoteId += "0";
            }
            else if( i == 7)
            {
                promoteId += "1";
            }
            else
                promoteId += baseId[i];
        }
        return promoteId;
    }

    /// <summary>
    /// Shows a cost confirmation popup for each requirement that LegoFusionInfo reports for the
    /// left material's grade, and both popups call OnRequestFusion. If neither check passes,
    /// nothing is shown or sent.
    /// </summary>
    public void RequestFusion()
    {
        if (materials[0] == null || materials[1] == null)
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui)
                .GetComponent<PopupUI>()
                .SetPopup("Hero_Lego_LegoFusionNoItem", "Common_Button_Confirm");

            return;
        }

        string fusionGrade = materials[0].Id.Substring(2, 1);

        if (Singleton<LegoFusionInfo>.GetInstance.HasRequiredGold(fusionGrade))
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui)
                .GetComponent<PopupUI>()
                .SetCurrentPopup("Hero_Lego_LegoFusionGoods", Singleton<LegoFusionInfo>.GetInstance.GetRequiredGold(fusionGrade), PopupUI.currentType.Gold, new EventDelegate(this, "OnRequestFusion"));
        }
        if (Singleton<LegoFusionInfo>.GetInstance.HasRequiedLegoFusionMat(fusionGrade))
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui)
                .GetComponent<PopupUI>()
                .SetCurrentPopup("Hero_Lego_LegoFusionGoods",Singleton<LegoFusionInfo>.GetInstance.GetRequiedLegoFusionMat(fusionGrade), PopupUI.currentType.LegoFusion, new EventDelegate(this, "OnRequestFusion"));
        }
    }

    /// <summary>
    /// index picks which selectedHighLights entry lights during the fill sequence. Afterward both
    /// materials are cleared without being returned to brickList, because the fusion used them up,
    /// and only the result brick id is added.
    /// </summary>
    IEnumerator FusionAnimation(string id, int index)
    {
        blockTouch.SetActive(true);

        for(int i = 0; i < startingAnis.Length; i++)
        {
            startingAnis[i].SetActive(true);
        }
        yield return new WaitForSeconds(1.45f);

        for(int i = 0; i < selectingFillAnis.Length; i++)
        {
            yield return StartCoroutine(selectingFillAnis[i].Animation());

            // C# integer division truncates toward zero, so fills 0, 1 and 2 map to 0, fills 3 and
            // 4 to 1, and fills 7 and 8 to 3. The chosen highlight lights after the first matching
            // fill.
            if((i-1) / 2 == index)
                selectedHighLights[index].SetActive(true);
        }
        yield return new WaitForSeconds(1f);

        for(int i = 0; i < startingAnis.Length; i++)
        {
            startingAnis[i].SetActive(false);
        }
        for(int i = 0; i < selectedHighLights.Length; i++)
        {
            selectedHighLights[i].SetActive(false);
        }
        for(int i = 0; i < selectingFillAnis.Length; i++)
        {
            selectingFillAnis[i].StopAnimation();
        }

        brickList.AddItem(id, 1);

        LeftIcon.mainTexture = null;
        materials[0] = null;
        RightIcon.mainTexture = null;
        materials[1] = null;

        blockTouch.SetActive(false);

        ShowFusionInfo();

        GameObject rewardObj = PopupContainer.GetPopupUI(UIView.OverlayViewName.lego_rewardpop);

        rewardObj.GetComponent<LegoRewardPopup>().SetInfo(Singleton<LegoBaseInfo>.GetInstance.GetBrickInst(id), "Hero_Lego_Fusion");
        rewardObj.GetComponent<UIView>().OpenUI();
    }

    /// <summary>
    /// Sends {"lego_list": [left Id, right Id]} as ints; both slots must be filled, which
    /// RequestFusion checks before any popup can call this.
    /// </summary>
    void OnRequestFusion()
    {
        LitJson.JsonData send = new LitJson.JsonData();
        LitJson.JsonData materialIds = new LitJson.JsonData();

        for (int i = 0; i < materials.Length; i++)
        {
            materialIds.Add(int.Parse(materials[i].Id));
        }

        send["lego_list"] = materialIds;

        MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("fusion_lego",
            send,
            ResponseFusion,
            OnFail,
            true,
            true);
    }
    /// <summary>
    /// Matches the rewarded brick's index-5 stat digit against the outcome Ids in the order R, D
    /// (only when D is shown), L, U. A later match overwrites an earlier one, and no match leaves
    /// 0, the same value as R. The result maps R=0, D=1, L=2, U=3.
    /// </summary>
    void ResponseFusion(LitJson.JsonData data)
    {
        string id = LitJson.ExJsonData.GetField(LitJson.ExJsonData.GetField(LitJson.ExJsonData.GetField(data, "reward"), "materials")[0], "base").ToString();

        string stat = id.Substring(5, 1);

        int index = 0;
        if(R_id.Substring(5, 1) == stat)
        {
            index = 0;
        }
        if(!D_block.gameObject.activeSelf && D_id.Substring(5, 1) == stat)
        {
            index = 1;
        }
        
        if (L_id.Substring(5, 1) == stat)
        {
            index = 2;
        }
        if (U_id.Substring(5, 1) == stat)
        {
            index = 3;
        }
        
        StartCoroutine(FusionAnimation(id, index));
    }
    void OnFail(string msg)
    {
        Debug.Log(msg);
    }

    /// <summary>
    /// True while either slot holds a brick that would need returning.
    /// </summary>
    public bool modified
    {
        get
        {
            return materials[0] != null || materials[1] != null;
        }
    }

    public bool matSelected
    {
        get
        {
            return materials[0] != null || materials[1] != null;
        }
    }

    /// <summary>
    /// Two-character value at index 1 of the left brick, or of the right one if the left is empty,
    /// or 0 when both are empty.
    /// </summary>
    public int matGrade
    {
        get
        {
            if (materials[0] != null)
                return int.Parse(materials[0].Id.Substring(1, 2));
            
            if(materials[1] != null)
                return int.Parse(materials[1].Id.Substring(1, 2));

            return 0;
        }
    }

    /// <summary>
    /// Returns both slot bricks to brickList; empty slots are skipped by RemoveMaterial.
    /// </summary>
    public void OnChangeView()
    {
        RemoveMaterial(true);
        RemoveMaterial(false);
    }
}
