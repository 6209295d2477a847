/*
 * Keeps one tab selected: ChanageTab deselects the previous tab and selects the new one, and Awake
 * clicks initTab, defaulting to the first entry.
 */
using UnityEngine;

public class TabControllerUI : MonoBehaviour {

    public TabUI[] tabUIs;
    public TabUI initTab;

    private TabUI currentTab;

    public void ChanageTab(TabUI tabUI)
    {
        if (currentTab == tabUI)
            return;

        if(currentTab != null)
        currentTab.SelectedTabUI(false);

        currentTab = tabUI;
        currentTab.SelectedTabUI(true);
    }

    void Awake()
    {
        if(initTab == null)
            initTab = tabUIs[0];

        initTab.OnClick();
    }
}
