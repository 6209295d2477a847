/*
 * Tints a set of NGUI widgets while the button is held. A press records each widget's color and
 * paints it with color, and the release restores the recorded colors.
 */
using UnityEngine;
using System.Collections.Generic;

public class BtnColorChange : MonoBehaviour
{
    public UIWidget[] defaultObjs;
    public Color color;

    List<Color> defaultColors;

    void OnPress(bool isPressed)
    {
        if(enabled)
        {
            if(isPressed)
            {
                defaultColors = new List<Color>();
                for(int i=0; i<defaultObjs.Length; i++)
                {
                    defaultColors.Add(defaultObjs[i].color);
                    defaultObjs[i].color = color;
                }
            }
            else
            {
                // Restoring reads defaultColors by the same index, so defaultObjs must not change
                // between the press and the release.
                for(int i=0; i<defaultObjs.Length; i++)
                {
                    defaultObjs[i].color = defaultColors[i];
                }
            }
        }
    }
}
