using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One tab button under a TabControllerUI. A click selects it through the controller, then runs
/// the handlers that open its content.
/// </summary>
public class TabUI : MonoBehaviour
{
    public GameObject selectedObj;
    public GameObject unselectedObj;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    public void SelectedTabUI(bool selected)
    {
        selectedObj.SetActive(selected);
        unselectedObj.SetActive(!selected);
    }

    public void OnClick()
    {
        GetComponentInParent<TabControllerUI>().ChanageTab(this);

        for (int i = 0; i < onClick.Count; i++)
        {
            onClick[i].Execute();
        }
    }
}
