/*
 * One material slot on the promote screen: it shows a brick's icon, and on click it returns that
 * brick to brickList and asks enhanceTab to remove the material at this slot's index.
 */
using UnityEngine;

public class LegoEnhanceMat : MonoBehaviour
{
    [SerializeField] LegoEnhance enhanceTab;
    [SerializeField] LegoBrickList brickList;
    [SerializeField] UITexture icon;
    [SerializeField] UIWidget widget;
    public LegoBrickInst _inst;

    int _index = 0;

    public void SetMat(LegoBrickInst inst, int index, int depth = -1)
    {
        _inst = inst;
        _index = index;
        // icon.depth is set even when depth is -1; only widget.depth is skipped then.
        icon.depth = depth;
        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.LEGO, inst.Icon, icon);

        if (depth != -1)
            widget.depth = depth;
    }

    void OnClick()
    {
        brickList.AddItem(_inst.Id, 1);
        enhanceTab.RemoveMaterial(_index);
    }
}
