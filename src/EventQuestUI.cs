/*
 * Drives the event quest screen: a list of main events and, for the selected one, its sub quests,
 * title, description and end date. Awake caches the event id list and the scroll panel's start
 * position, and subscribes to the player's event quest change notice, which OnDestroy removes. On
 * each enable the first event is shown, the scroll is reset and a main item is created for each
 * event that lacks one. Clicking a main item calls MainEventClick, which resets the scroll and
 * rebuilds the sub list for that event. Sub items are reused by position and surplus ones are
 * destroyed, so the grid grows and shrinks with the selected event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELRIVIO;

public class EventQuestUI : MonoBehaviour
{

    public UIPanel scrollPanel;
    public UIGrid SubQuestGrid;
    public UIGrid MainQuestGrid;
    public GameObject SubQuestItem;
    public GameObject MainQuestItem;
    public GameObject OneImageItem;

    public UILabel EventNameLabel;
    public UILabel EventTimeLimitLabel;
    public UILabel EventDesc;

    private EventQuestBaseInfo questBaseInfo;
    private List<string> questBaseInfoMIDs;
    private List<LitJson.JsonData> subDataList;

    /// <summary>
    /// Scroll start position, saved once in Awake so every reset returns to the layout's original
    /// spot.
    /// </summary>
    private Vector3 scrollpanelPos;

    void Awake()
    {
        questBaseInfo = Singleton<EventQuestBaseInfo>.GetInstance;
        questBaseInfoMIDs = questBaseInfo.EventQuestMIDs();
        scrollpanelPos = scrollPanel.transform.localPosition;

        MonoSingletonWithCreate<PlayerContext>.GetInstance.onChangeEventQuest += ChangeEventState;
    }

    void OnEnable()
    {
        // The first event id is the default selection each time the screen opens, so the id list
        // needs at least one entry.
        SetContentsText(questBaseInfoMIDs[0], "1");
        scrollPanel.clipOffset = Vector2.zero;
        scrollPanel.transform.localPosition = scrollpanelPos;

        for (int i = 0; i < questBaseInfo.EventQuestMIDs().Count; i++)
        {
            // Items are created only for indexes past the current child count, so re-enabling does
            // not duplicate them and existing items are not set again.
            if (MainQuestGrid.GetChildList().Count <= i)
            {
                GameObject go1 = Instantiate(MainQuestItem, Vector3.zero, Quaternion.identity) as GameObject;
                go1.SetActive(true);
                MainQuestGrid.AddChild(go1.transform);
                go1.transform.SetParent(MainQuestGrid.gameObject.transform);
                go1.transform.localScale = Vector3.one;

                MainEventQuestItem mitem = go1.GetComponent<MainEventQuestItem>();
                // ClickItem routes the item's click back to MainEventClick with its event id.
                mitem.ClickItem = MainEventClick;
                mitem.SetItem(questBaseInfoMIDs[i]);
            }
        }

        TransSubItemList(questBaseInfoMIDs[0]);
    }

    void OnDisable()
    {

    }

    void OnDestroy()
    {
        // HasInstance is checked first so teardown unsubscribes only from a context that exists.
        if (MonoSingletonWithCreate<PlayerContext>.HasInstance)
            MonoSingletonWithCreate<PlayerContext>.GetInstance.onChangeEventQuest -= ChangeEventState;
    }

    private void SetContentsText(string qid, string sqid)
    {
        EventNameLabel.text = questBaseInfo.MEventName(qid);
        EventDesc.text = questBaseInfo.MEventDesc(qid);
        // The end date comes from sub quest "1" of the event and is shown as year, month and day.
        DateTime timeToEnd = MonoSingletonWithCreate<PlayerContext>.GetInstance.GetExpireTime(qid, sqid);
        EventTimeLimitLabel.text = string.Format("{0}년 {1}월 {2}일 까지", timeToEnd.Year, timeToEnd.Month, timeToEnd.Day);
    }

    /// <summary>
    /// The bool argument is not used; each main item re-evaluates its highlight.
    /// </summary>
    public void ChangeEventState(bool value)
    {
        List<Transform> ui_list = MainQuestGrid.GetChildList();
        for (int i = 0; i < ui_list.Count; i++)
        {
            ui_list[i].GetComponent<MainEventQuestItem>().SetHighLight();
        }
    }

    public void MainEventClick(string Id)
    {
        scrollPanel.clipOffset = Vector2.zero;
        scrollPanel.transform.localPosition = scrollpanelPos;
        TransSubItemList(Id);
        SetContentsText(Id, "1");
    }

    private void TransSubItemList(string mainEventID)
    {
        Dictionary<string, LitJson.JsonData> subItemData = questBaseInfo.GetSubEvenQuestData(mainEventID);
        // All-image events hide the grid and show the single image item instead.
        if (Singleton<EventQuestBaseInfo>.GetInstance.isAllImageType(mainEventID))
        {
            SubQuestGrid.gameObject.SetActive(false);

            OneImageItem.gameObject.SetActive(true);
            OneImageItem.gameObject.GetComponent<SubEventQuestItem>().SetSubEvent(string.Empty, "1", "1");
        }
        else
        {
            SubQuestGrid.gameObject.SetActive(true);
            OneImageItem.gameObject.SetActive(false);

            LitJson.JsonData jd;
            int index = 0;

            // Sub quest keys are 1-based strings: child i shows the entry keyed (i+1), e.g. child
            // 0 uses "1". Existing children are renamed and rebound, and missing ones are
            // instantiated.
            for (int i = 0; i < subItemData.Count; i++)
            {
                if (SubQuestGrid.GetChildList().Count <= i)
                {
                    GameObject go1 = Instantiate(SubQuestItem, Vector3.zero, Quaternion.identity) as GameObject;
                    go1.SetActive(true);
                    SubQuestGrid.AddChild(go1.transform);
                    go1.transform.SetParent(SubQuestGrid.gameObject.transform);
                    go1.transform.localScale = Vector3.one;
                    go1.name = i.ToString();

                    SubEventQuestItem item1 = go1.GetComponent<SubEventQuestItem>();
                    subItemData.TryGetValue((i + 1).ToString(), out jd);
                    item1.SetSubEvent(jd["Desc"].ToString(), mainEventID, (i + 1).ToString());
                }
                else
                {
                    GameObject go1 = SubQuestGrid.GetChild(i).gameObject;
                    go1.name = i.ToString();
                    SubEventQuestItem item1 = go1.GetComponent<SubEventQuestItem>();
                    subItemData.TryGetValue((i + 1).ToString(), out jd);
                    item1.SetSubEvent(jd["Desc"].ToString(), mainEventID, (i + 1).ToString());
                }
                index = i;
            }

            // Children past the last filled index are removed from the end backwards, so lower
            // indexes stay valid. Example: 5 children and 3 entries leave index 2, and children 4
            // and 3 are removed.
            int listCount = SubQuestGrid.GetChildList().Count;
            for (int i = (listCount - 1); i > index; i--)
            {
                GameObject go1 = SubQuestGrid.GetChild(i).gameObject;
                SubQuestGrid.RemoveChild(go1.transform);
                DestroyObject(go1);
            }
        }
        // Set in both branches so the grid lays out on its next update.
        SubQuestGrid.repositionNow = true;

    }
}
