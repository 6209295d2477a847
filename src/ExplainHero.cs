/*
 * Shows a stat explanation on HeroStatsTab while the element is pressed, and hides it on release.
 */
using UnityEngine;

public class ExplainHero : MonoBehaviour {

	[SerializeField]
	private HeroStatsTab statsTab;
	
	[SerializeField]
	private int position;

	void OnPress(bool onDown)
	{
		if (onDown)
		{
			statsTab.ExplainOn((HeroStatsTab.ExplainType)(position), position);
		}
		else
		{
			statsTab.ExplainOff();
		}
	}
}
