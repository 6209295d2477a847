/*
 * Shows the player's VIP level, the progress to the next level, and a pager that compares two
 * levels' bonus text side by side. OnEnable opens the pager at the player's own level. ViewPrePage
 * and ViewNextPage step from the stored level field, and CheckPageButton hides the buttons at
 * level 0 and at the top level so the buttons cannot page out of range.
 */
using UnityEngine;

public class VIPBenefitUI : MonoBehaviour
{
	[SerializeField]
	private UILabel VipLevel;
	
	[SerializeField]
	private UILabel RequireVipPoint;
	[SerializeField]
	private UILabel CurrentVipPoint;
	
	[SerializeField]
	private UIProgressBar vipPoint;

	[SerializeField]
	private UILabel leftVIPLevel;
	[SerializeField]
	private UILabel leftLabel;

	[SerializeField]
	private UILabel rightVIPLevel;
	[SerializeField]
	private UILabel rightLabel;

	[SerializeField]
	private GameObject preBtn;
	[SerializeField]
	private GameObject nextBtn;


	/// <summary>
	/// Level shown on the left page; the right page always shows level + 1.
	/// </summary>
	private int level;

	void OnEnable()
	{
		ViewPage(MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel);
		SetVipInfo();
	}

	/// <summary>
	/// Below the top level, progress is points against the threshold of the next level: 300 points
	/// with a next threshold of 500 shows 200 needed, 300/500 and a bar at 0.6. At or above the top
	/// level the bar is full and the text reads max.
	/// </summary>
	public void SetVipInfo()
	{
		VipLevel.text = "VIP "+MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel.ToString();
		if(MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel >= Singleton<TELRIVIO.VIPLevelInfo>.GetInstance.GetMaxVIPLevel())
		{
			vipPoint.value = 1f;
			CurrentVipPoint.text = "max";
			RequireVipPoint.text = "0";
		}
		else
		{
			int currVipExp = MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPPoint;
			int nextVipExp = Singleton<TELRIVIO.VIPLevelInfo>.GetInstance.GetExp(MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel + 1);
			RequireVipPoint.text = (nextVipExp - currVipExp).ToString();
			CurrentVipPoint.text = currVipExp.ToString() + "/" + nextVipExp.ToString();
			vipPoint.value = (float)currVipExp / (float)nextVipExp;
		}
	}

	public void ViewPage(int currLevel)
	{
		level = currLevel;
		leftVIPLevel.text = "VIP " + currLevel.ToString();
		rightVIPLevel.text = "VIP " + (currLevel + 1).ToString();
		
		
		// NULL marks a line that does not apply, and such lines become empty strings when the
		// label is built. So level 0 leaves the left page empty, and level 1 omits the line about
		// including lower-level bonuses.
		string currLabel = "NULL";
		string currPeak = "NULL";
		string currLimit = "NULL";
		
		// currLevel is 0
		if(currLevel == 0)
		{
			
		}
		// currLevel is 1
		else if(currLevel == 1)
		{
			// Keys are padded to two digits, so level 3 looks up VIPBONUS_Peak_03, and the level
			// itself is passed as format argument {0}.
			currPeak = string.Format(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("VIPBONUS_Peak_" + currLevel.ToString("00")), currLevel);
			currLimit = string.Format(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("VIPBONUS_Limit_" + currLevel.ToString("00")), currLevel);
		}
		// currLevel is 2 over
		else
		{
			currLabel = string.Format(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("VIPBONUS_Common_IncludeVIPBONUS"), currLevel - 1);
			
			currPeak = string.Format(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("VIPBONUS_Peak_" + currLevel.ToString("00")), currLevel);
			currLimit = string.Format(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("VIPBONUS_Limit_" + currLevel.ToString("00")), currLevel);
		}
		
		// Each line is wrapped in an NGUI colour tag [RRGGBBAA]...[-] and ends with a newline only
		// when the line is present.
		leftLabel.text = string.Format("[3F8ADFFF]{0}[-][46A542FF]{1}[-][FCE8D0FF]{2}[-]", currLabel == "NULL" ? string.Empty : currLabel + "\n",
		                               currPeak == "NULL" ? string.Empty : currPeak + "\n"
		                               ,currLimit == "NULL" ? string.Empty : currLimit + "\n");
		
		
		// At the top level there is no next level, so all three right-hand lines stay NULL and the
		// right page is blank.
		string nextLabel = "NULL";
		string nextPeak = "NULL";
		string nextLimit = "NULL";
		
		// currLevel is max
		if(currLevel == Singleton<TELRIVIO.VIPLevelInfo>.GetInstance.GetMaxVIPLevel())
		{
			
		}
		// currLevel is below max
		else
		{
			// The next level's page includes the current level's bonuses, the same rule the left
			// page applies with level - 1.
			nextLabel = string.Format(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("VIPBONUS_Common_IncludeVIPBONUS"), currLevel);
			nextPeak = string.Format(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("VIPBONUS_Peak_" + (currLevel + 1).ToString("00")), currLevel + 1);
			nextLimit = string.Format(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("VIPBONUS_Limit_" + (currLevel + 1).ToString("00")), currLevel + 1);
		}
		rightLabel.text = string.Format("[3F8ADFFF]{0}[-][46A542FF]{1}[-][FCE8D0FF]{2}[-]", nextLabel == "NULL" ? string.Empty : nextLabel + "\n",
		                                nextPeak == "NULL" ? string.Empty : nextPeak + "\n"
		                                ,nextLimit == "NULL" ? string.Empty : nextLimit + "\n");
		
		
		
		CheckPageButton(currLevel);
	}
	
	public void ViewPrePage()
	{
		ViewPage(level - 1);
	}
	
	public void ViewNextPage()
	{
		ViewPage(level + 1);
	}
	
	public void CheckPageButton(int currLevel)
	{
		preBtn.SetActive(currLevel != 0);
		
		nextBtn.SetActive (currLevel != Singleton<TELRIVIO.VIPLevelInfo>.GetInstance.GetMaxVIPLevel ());
	}
}
