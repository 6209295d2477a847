/*
 * Shows one completed-quest banner. SetCompletedQuest stores the quest id and puts its localized
 * completion text in the label. SetWatchedPref later records that id as watched in PlayerPrefs and
 * drops it from the completed list.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System.Collections.Generic;
using TELRIVIO;

/// <summary>
/// 완료된 퀘스트 배너 (팝업)
/// </summary>
public class CompletedQuestUI : MonoBehaviour {
	[SerializeField] private SJLabel desc;
	[SerializeField] private UIPanel panel;

	public MoveAnimation openAni;
	public MoveAnimation closeAni;

	private string id;

	/// <summary>
	/// 완료된 퀘스트 정보 셋팅
	/// </summary>
	/// <param name="info">퀘스트 정보</param>
	public void SetCompletedQuest (QuestInfo info) {
		id = info.id;
		desc.SetText(Singleton<Locale>.GetInstance.GetValue(info.completeDesc));
	}

	/// <summary>
	/// 가장 최근에 확인한 완료된 퀘스트 셋팅
	/// </summary>
	public void SetWatchedPref () {

		// Both PlayerPrefs entries hold JSON string arrays and default to "[]" when absent. The id
		// is appended without a duplicate check, while RemoveAll strips every matching entry from
		// the completed list.
		JsonData watchedIDs = JsonMapper.ToObject (PlayerPrefs.GetString (QuestInfo.WatchedQuestIDs, "[]"));
		List<string> watchedList = JsonMapper.ToObject<List<string>> (watchedIDs.ToJson());
		watchedList.Add (id);
		PlayerPrefs.SetString (QuestInfo.WatchedQuestIDs, JsonMapper.ToJson (watchedList));

		JsonData completedIDs = JsonMapper.ToObject (PlayerPrefs.GetString (QuestInfo.CompletedQuestIDs, "[]"));
		List<string> completedList = JsonMapper.ToObject<List<string>> (completedIDs.ToJson());
		completedList.RemoveAll (delegate (string q) {
			return q == id;
		});
		PlayerPrefs.SetString (QuestInfo.CompletedQuestIDs, JsonMapper.ToJson (completedList));
	}
	
	public void SetDepth (int depth ) {
		panel.depth = depth;
	}
}
