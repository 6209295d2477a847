/*
 * Shows a hero's remaining HP and MP as two progress bars, with an optional death mark that
 * appears once HP reaches zero or below.
 */
using UnityEngine;
using TELRIVIO;

public class HeroRemaininfoUI : MonoBehaviour {

	[SerializeField]
	private UIProgressBar	hpBar;
	[SerializeField]
	private UIProgressBar	mpBar;
	
	[SerializeField]
	private GameObject		dieMark;

	public void ActiveUI(bool value)
	{
		gameObject.SetActive(value);
		InitUI();
	}
	
	public void SetUI(float hpRate, float mpRate)
	{
		// Any HP of zero or less forces both bars to 0 whatever mpRate is, so SetUI(-0.1f, 0.6f)
		// leaves MP at 0.
		if(hpRate <= 0)
		{
			hpBar.value = 0;
			mpBar.value = 0;
			if(dieMark != null)
			{
				dieMark.SetActive(true);
			}
		}
		else
		{
			hpBar.value = hpRate;
			mpBar.value = mpRate;
			if(dieMark != null)
			{
				dieMark.SetActive(false);
			}
		}
	}
	
	public void InitUI()
	{
		hpBar.value = 0;
		mpBar.value = 0;
		if(dieMark != null)
		{
			dieMark.SetActive(false);
		}
	}

	public float HP
	{
		get
		{
			return hpBar.value;
		}
	}

	public float MP
	{
		get
		{
			return mpBar.value;
		}
	}
	
}
