/*
 * Button handlers that open the scholar dungeon, gold treasure dungeon or arena views through
 * ViewContainer.
 */
using UnityEngine;
using TELRIVIO;

public class SpecialDungeons : MonoBehaviour {

    public void OpenScholarDungeonList()
    {
        var uiobj = ViewContainer.GetViewUI(UIView.BaseViewName.scholarDungeons);

        var view = uiobj.GetComponent<UIView>();

        view.OpenUI();
    }

    public void OpenTreasureDungeonList()
    {
        var uiobj = ViewContainer.GetViewUI(UIView.BaseViewName.treasure_gold_dungeon);
        var view = uiobj.GetComponent<UIView>();
        view.OpenUI();
    }

    public void Arena()
    {
        // The arena view opens only while the arena stage's time condition is open. Otherwise a
        // popup shows the period error text with a confirm button.
        if (Singleton<StageTimeInfo>.GetInstance.IsOpenedDungeon(Singleton<StageBaseInfo>.GetInstance.GetStageTimeConditionId(ArenaUI.arenaStageID)))
        {
            var arenaUI = ViewContainer.GetViewUI(UIView.BaseViewName.arena);
            arenaUI.GetComponent<UIView>().OpenUI();
            return;
        }

        PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>()
                .SetPopup("Arena_Required_PeriodError", "Common_Button_Confirm");
    }
}
