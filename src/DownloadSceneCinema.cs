/*
 * Plays a fixed sequence of animators one at a time, with next and previous buttons and a
 * "current/total" page label. PlayAni hides the current animator, shows the chosen one, stops the
 * button animations and refreshes the buttons and label. Update then starts the pulse on whichever
 * buttons are visible once the clip on layer 0 has finished.
 */
using UnityEngine;

public class DownloadSceneCinema : MonoBehaviour 
{
	public Animator[] animators;
	public int currAni = 0;
	public GameObject nextBtn;
	public GameObject preBtn;
	public ScaleAnimation nextBtnAni;
	public ScaleAnimation preBtnAni;
	public UILabel aniLabel;
	public GameObject BG;

	/// <summary>
	/// Set to true once the button pulse starts, so Update stops checking until PlayAni resets it.
	/// </summary>
	private bool aniOn = false;

	[ContextMenu("StartCinema")]
	public void StartCinema()
	{
		BG.SetActive(false);
		currAni = 0;
		PlayAni(0);
	}

	// Update is called once per frame
	void Update () 
	{
		if(!aniOn)
		{
			if(animators[currAni].GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
			{
				BtnAni(true);
			}
		}
	}

	public void NextAni()
	{
		if(currAni + 1 < animators.Length) PlayAni(currAni + 1);
	}

	public void PreAni()
	{
		if(currAni - 1 >= 0) PlayAni(currAni - 1);
	}

	public void SetUI()
	{
		nextBtn.SetActive(currAni + 1 < animators.Length);
		preBtn.SetActive(currAni - 1 >= 0);
		// Shows a one-based page; for example, index 2 of 5 animators shows "3/5".
		aniLabel.text = (currAni + 1).ToString() + "/" + animators.Length.ToString();
	}

	private void BtnAni(bool on)
	{
		aniOn = on;
		
		if(on)
		{
			if(nextBtn.activeSelf) nextBtnAni.StartAnimation();
			if(preBtn.activeSelf) preBtnAni.StartAnimation();
		}
		else
		{
			nextBtnAni.StopAnimation();
			preBtnAni.StopAnimation();
		}
	}

	private void PlayAni(int index)
	{
		// The current animator is hidden before currAni changes, so only the newly chosen one
		// stays active.
		animators[currAni].gameObject.SetActive(false);
		currAni = index;
		animators[currAni].gameObject.SetActive(true);
		BtnAni(false);
		SetUI();
	}
}
