/*
 * Drives a download screen: sets a status label, a progress bar and a percent or count label, and
 * starts the linked cinema object.
 */
using UnityEngine;

/// <summary>
/// 카라리 리소스 다운로드용 ProgressbarUI 클래스
/// </summary>
public class ProgressBarUI : MonoBehaviour {

	/// <summary>
	/// UILabel.
	/// </summary>
	public UILabel labelUI;

	public UIProgressBar ProgressBar;

	public UILabel PercentLabel;

	public DownloadSceneCinema cinema;

	// Use this for initialization
	private void Start () {

		// Each missing reference logs an error and destroys the object. There is no return, so
		// both checks run and both can log.
		if(labelUI == null) 
		{
			Debug.LogError( "UI Instances are not set. Please Check Your Prefab.");
			Destroy( gameObject);
		}

		
		if(ProgressBar == null) 
		{
			Debug.LogError( "UI Instance are not set. Please check Your Prefab");
			Destroy( gameObject);
		}
		
	}

	public void SetLabelText(string labelText)
	{
		if(labelUI)
			labelUI.text = labelText;
	}


	public void SetLabelTextActive(bool value)
	{
		if(labelUI)
			labelUI.gameObject.SetActive(value);
	}
	
	public void SetDownloadBarValue(float fCurrentValue, float fCompleteValue)
	{
		// The bar shows the remaining share: current 25 of complete 100 gives 1 - 0.25 = 0.75, and
		// P1 renders it as a percent with one decimal.
		float _value = 1 - (fCurrentValue / fCompleteValue);
		
		if(ProgressBar)
			ProgressBar.value = _value;
		
		if(PercentLabel)
			PercentLabel.text = _value.ToString("P1");
	}
	
	public void SetDownloadBarText(int currCount,int totalCount)
	{
		PercentLabel.text = currCount.ToString() + "/" + totalCount.ToString();
	}

	public void SetDownloadBarValue(float value)
	{
		ProgressBar.gameObject.SetActive(true);
		ProgressBar.value = value;
	}

	public void StartCinema(){
		cinema.StartCinema ();
	}
}
