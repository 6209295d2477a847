/*
 * Editor context-menu helper that logs the name and depth of every UIPanel under this object,
 * including inactive ones, or a notice when none exist.
 */
using UnityEngine;

public class PanelFinder : MonoBehaviour {

    [ContextMenu("Find All Panel")]
    void FindAllPanel()
    {
        UIPanel[] panels = gameObject.GetComponentsInChildren<UIPanel>(true);
        if (panels.Length == 0)
        {
            Debug.Log("No Panel Found");
        }
        else
        {
            for (int i = 0; i < panels.Length; i++)
            {
                UIPanel panel = panels[i];
                Debug.Log(string.Format("Name: {0}  Depth:{1}",panel.gameObject.name,panel.depth));
            }
        }
    }
}
