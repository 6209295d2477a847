/*
 * Opens the difficulty popup for the first monster dungeon, checked in key order 01 to 07, that
 * StageTypeTimeInfo reports as open. It passes that dungeon's stage list to the popup and its key
 * for the title and description. When none is open, nothing is shown.
 */
using UnityEngine;
using TELRIVIO;

public class MonsterDugeions : MonoBehaviour
{
	string[] keys = new string[]{
		StageTypeTimeInfo.KEY_MONSTER01,
		StageTypeTimeInfo.KEY_MONSTER02,
		StageTypeTimeInfo.KEY_MONSTER03,
		StageTypeTimeInfo.KEY_MONSTER04,
		StageTypeTimeInfo.KEY_MONSTER05,
		StageTypeTimeInfo.KEY_MONSTER06,
		StageTypeTimeInfo.KEY_MONSTER07
	};
	
	public void OpenStage()
	{
		StageListInfo stangeListInfo = StageListInfo.GetInstance;
		StageTypeTimeInfo stageTimeInfo = StageTypeTimeInfo.GetInstance;

		string currentOpenStage = string.Empty;
		int[] st = null;
		for(int i = 0; i < keys.Length; i++)
		{
			string key = keys[i];

			if(StageTypeTimeInfo.GetInstance.IsOpenedDungeon(key))
			{
				currentOpenStage = key;
				st = stangeListInfo.GetMonsterStageList(currentOpenStage);
				break;
			}
		}

		if(!string.IsNullOrEmpty(currentOpenStage))
		{
			GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.difficulty);
			popup.GetComponent<UIView>().OpenUI();
			popup.GetComponent<DifficultyUI>().SetDifficultyUI(st);
			popup.GetComponent<DifficultyUI>().SetTitleAndDesc(currentOpenStage);
		}
	}
}
