/*
 * Recolors a target NGUI label's text and effect colors in response to the hover, press and click
 * messages of the object it sits on, using one color pair for the pressed state and one for the
 * normal state.
 */
using UnityEngine;

public class ButtonLabelClolor : MonoBehaviour 
{
	public UILabel targetLabel;

	public Color normalTextColor 		= Color.white;
	public Color normalEffectColor 	= Color.white;
	public Color pressedTextColor 		= Color.white;
	public Color pressedEffectColor 	= Color.white;

	void OnHover (bool isOver)
	{
		if(isOver)
		{
			targetLabel.color 		= pressedTextColor;
			targetLabel.effectColor = pressedEffectColor;
		}
		else
		{
			targetLabel.color 		= normalTextColor;
			targetLabel.effectColor = normalEffectColor;
		}
	}

	void OnPress (bool isPress)
	{
		if(isPress)
		{
			targetLabel.color 		= pressedTextColor;
			targetLabel.effectColor = pressedEffectColor;
		}
		else
		{
			targetLabel.color 		= normalTextColor;
			targetLabel.effectColor = normalEffectColor;
		}
	}

	/// <summary>
	/// Leaves the pressed colors in place until a later hover-out or release restores the normal
	/// pair.
	/// </summary>
	void OnClick()
	{
		targetLabel.color 		= pressedTextColor;
		targetLabel.effectColor = pressedEffectColor;
	}

	void OnEnable()
	{
		targetLabel.color 		= normalTextColor;
		targetLabel.effectColor = normalEffectColor;
	}
}
