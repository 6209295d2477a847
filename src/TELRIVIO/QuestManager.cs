/*
 * Keeps the player's main and daily quests, filled from server quest data through UpdateQuest and
 * served to the UI by index in sorted order. Each type has a dictionary of QuestInfo by id plus a
 * sorted id list, and only ids in that list are counted or returned by index; for main quests the
 * list holds just one id per group, the group being characters 1–2 of the id. Each daily quest
 * gets a coroutine that waits until its next reset hour and then requests the quest list again.
 * RequestQuestReward stores the quest id and type, and the response removes that quest, lists the
 * next main quest of its group, re-sorts, raises onSuccess and opens the reward popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;


namespace TELRIVIO {
	public class QuestManager : MonoSingletonWithCreate<QuestManager> {
	
		public delegate void OnResponseQuestList ();


		Dictionary<string, QuestInfo> mainQuestData;
		List<string>sortedMainQuest;
		
		Dictionary<string, QuestInfo> dailyQuestData;
		List<string> sortedDailyQuest;

		/// <summary>
		/// One timer coroutine per daily quest id; registering the id again stops the previous one
		/// and stores the new one.
		/// </summary>
		Dictionary<string, Coroutine> questTimer;

		/// <summary>
		/// Remember the quest of the pending reward request until its response or failure; only one
		/// such request is tracked.
		/// </summary>
		string questId;
		QuestInfo.QuestType questType;

		public System.Action onSuccess;

		QuestBaseInfo questBaseInfo {
			get {
				return Singleton<QuestBaseInfo>.GetInstance;
			}
		}
		QuestDailyInfo questDailyInfo {
			get {
				return Singleton<QuestDailyInfo>.GetInstance;
			}
		}

		PlayRecords playRecords {
			get {
				return MonoSingletonWithCreate<PlayRecords>.GetInstance;
			}
		}
		PlayerContext playerContext {
			get {
				return MonoSingletonWithCreate<PlayerContext>.GetInstance;
			}
		}

		void Awake() {
			InitializeSingleton (() => {
				questTimer = new Dictionary<string, Coroutine>();

				mainQuestData = new Dictionary<string, QuestInfo> ();
				sortedMainQuest = new List<string>();

				dailyQuestData = new Dictionary<string, QuestInfo> ();
				sortedDailyQuest = new List<string>();

			});
		}

		/// <summary>
		/// Creates the same empty containers as Awake and also drops every onSuccess listener.
		/// </summary>
		public void Init() {
			InitializeSingleton (() => {
				questTimer = new Dictionary<string, Coroutine>();
				
				mainQuestData = new Dictionary<string, QuestInfo> ();
				sortedMainQuest = new List<string>();
				
				dailyQuestData = new Dictionary<string, QuestInfo> ();
				sortedDailyQuest = new List<string>();
				
				onSuccess = null;
			});
		}

		/// <summary>
		/// Each key under "quest_list" and "daily_quest_list" is registered, a missing section is
		/// skipped, and both lists are re-sorted at the end.
		/// </summary>
		public void UpdateQuest (JsonData data) {
			if(ExJsonData.GetField(data, "quest_list") != null){
				foreach(string id in ExJsonData.GetField(data, "quest_list").Keys){
					RegisterQuest(id, ExJsonData.GetField(ExJsonData.GetField(data, "quest_list"), id), QuestInfo.QuestType.MainQuest);
				}
			}

			if(ExJsonData.GetField(data, "daily_quest_list") != null){
				foreach(string id in ExJsonData.GetField(data, "daily_quest_list").Keys){
					RegisterQuest(id, ExJsonData.GetField(ExJsonData.GetField(data, "daily_quest_list"), id), QuestInfo.QuestType.DailyQuest);
				}
			}

			ArrangeQuest();
		}

		/// <summary>
		/// Ids unknown to the static quest tables are ignored. A new main quest is listed only if
		/// no listed id shares its characters 1–2: with "1012" listed, a new "1013" is stored but
		/// not listed. Ids need at least three characters for Substring(1,2).
		/// </summary>
		void RegisterQuest (string id, JsonData data, QuestInfo.QuestType type) {
			if (type == QuestInfo.QuestType.MainQuest) {
				QuestInfo info = questBaseInfo.GetQuestInfo (id);
				if(info == null)
					return;

				info.SetServerData (data);

				if (!mainQuestData.ContainsKey (id)) {
					mainQuestData.Add (id, info);
					string sameGroup = sortedMainQuest.Find((string quest) => quest.Substring(1,2) == id.Substring(1,2));
					if( sameGroup == null)
						sortedMainQuest.Add (id);
				} else {
					mainQuestData[id] = info;
				}
			} else {
				QuestInfo info = questDailyInfo.GetQuestInfo (id);
				if(info == null)
					return;
				
				info.SetServerData (data);
				
				if (!dailyQuestData.ContainsKey (id)) {
					dailyQuestData.Add (id, info);
					sortedDailyQuest.Add (id);
				} else {
					dailyQuestData[id] = info;
				}

				// Shifts the current time by the timezone in minutes, then builds today's reset at
				// hour resetTime. At 22:00 with resetTime 5 the reset has passed, so the wait is
				// 05:00 next day minus 22:00, 7 hours; at 03:00 it is 2 hours.
				DateTime time = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
				time = time.AddMinutes(MonoSingletonWithCreate<SJTimer>.GetInstance.timezone);
				DateTime resetTime = new DateTime(time.Year, time.Month, time.Day, info.resetTime, 0, 0);

				Coroutine timer = null;

				if (time > resetTime) {
					timer = StartCoroutine(QuestTimer (id, resetTime + TimeSpan.FromDays (1) - time));
				} else {
					timer = StartCoroutine(QuestTimer (id, resetTime - time));
				}

				if(questTimer.ContainsKey(id)){
					StopCoroutine(questTimer[id]);
					questTimer.Remove(id);
				}
				questTimer.Add(id, timer);
			}
		}

		public void ArrangeQuest () {
			// After a plain string sort, each list is sorted again with a comparator that puts
			// completed quests first.
			sortedMainQuest.Sort ();
			sortedDailyQuest.Sort ();

			sortedMainQuest.Sort (delegate(string lhs, string rhs) {
				return sortMainQuest(lhs, rhs);
			});

			sortedDailyQuest.Sort (delegate(string lhs, string rhs) {
				return sortDailyQuest(lhs, rhs);
			});

		}

		/// <summary>
		/// Completed quests come before incomplete ones, and ids ascend within each group: "1013"
		/// completed sorts ahead of "1005" incomplete.
		/// </summary>
		private int sortMainQuest (string lhs, string rhs) {
			if (mainQuestData[lhs].completed && mainQuestData[rhs].completed) {
				return lhs.CompareTo (rhs);
			} else if (mainQuestData[lhs].completed) {
				return -1;
			} else if (mainQuestData[rhs].completed) {
				return 1;
			} else {
				return lhs.CompareTo (rhs);
			}
		}

		private int sortDailyQuest (string lhs, string rhs) {
			if (dailyQuestData[lhs].completed && dailyQuestData[rhs].completed) {
				return lhs.CompareTo (rhs);
			} else if (dailyQuestData[lhs].completed) {
				return -1;
			} else if (dailyQuestData[rhs].completed) {
				return 1;
			} else {
				return lhs.CompareTo (rhs);
			}
		}

		/// <summary>
		/// The index must be below GetQuestAmount for that type; UpdateData is called on the quest
		/// before it is returned.
		/// </summary>
		public QuestInfo GetQuestInfo (int index, QuestInfo.QuestType type) {
			if (type == QuestInfo.QuestType.MainQuest) {
				QuestInfo info = mainQuestData[sortedMainQuest[index]];
				info.UpdateData();
				return info;
			}
			else {
				QuestInfo info = dailyQuestData[sortedDailyQuest[index]];
				info.UpdateData();
				return info;
			}

		}

		/// <summary>
		/// The Dictionary indexer throws KeyNotFoundException for an id not stored under the given
		/// type.
		/// </summary>
		public QuestInfo GetQuestInfo (string id, QuestInfo.QuestType type) {
			switch (type) {
			case QuestInfo.QuestType.MainQuest :
				return mainQuestData [id];				
			case QuestInfo.QuestType.DailyQuest :
				return dailyQuestData [id];				
			default :
				return null;
			}
		}

		/// <summary>
		/// True as soon as any stored main quest is completed, listed or not.
		/// </summary>
		public bool CheckCompleteMainQuest () {
			foreach (string key in mainQuestData.Keys) {
				if (mainQuestData[key].completed) {
					return true;
				}
			}
			return false;
		}

		public bool CheckCompleteDailyQuest () {
			foreach (string key in dailyQuestData.Keys) {
				if (dailyQuestData[key].completed) {
					return true;
				}
			}
			return false;
		}
		public int GetQuestAmount (QuestInfo.QuestType type) {
			if (type == QuestInfo.QuestType.MainQuest) {
				return sortedMainQuest.Count;
			} else {
				return sortedDailyQuest.Count;
			}
		}

		/// <summary>
		/// After the wait the quest list is requested with no callback.
		/// </summary>
		IEnumerator QuestTimer (string id, TimeSpan ttl) {
			yield return new WaitForSeconds((float)ttl.TotalSeconds);

			RequestQuestList(null);
		}

		public void RequestQuestReward (string id, QuestInfo.QuestType type) {
			NetworkManager netMgr = MonoSingletonWithCreate<NetworkManager>.GetInstance;
			
			JsonData data = new JsonData ();
			// int.Parse throws FormatException for a non-numeric id.
			data["quest_id"] = int.Parse(id);
			switch (type) {
			case QuestInfo.QuestType.MainQuest :
				data ["quest_type"] = "main";
				break;
			case QuestInfo.QuestType.DailyQuest :
				data ["quest_type"] = "daily";
				break;
			}
			
			questId = id;
			questType = type;
			netMgr.RequestProtocol2 ("quest_reward", data, ResponseQuestReward, OnFailedQuestReward, true, true);
		}

		void ResponseQuestReward (JsonData data) {
			if(questType == QuestInfo.QuestType.MainQuest){
				Singleton<GoogleAnalyticsLog>.GetInstance.MainQuest(questId);
			} else {
				Singleton<GoogleAnalyticsLog>.GetInstance.DailyQuest(questId);
			}

			if(ExJsonData.HasField(data, "account_lv"))
				MonoSingletonWithCreate<PlayerContext>.GetInstance.Level = (int)ExJsonData.GetField(data, "account_lv");

			if(ExJsonData.HasField(data, "account_exp"))
				MonoSingletonWithCreate<PlayerContext>.GetInstance.Exp = (int)ExJsonData.GetField(data, "account_exp");

			// The quest is taken out of whichever dictionary holds it, and its timer entry is
			// removed.
			if (mainQuestData.ContainsKey (questId)) {
				sortedMainQuest.Remove(questId);
				mainQuestData.Remove (questId);
			} else if (dailyQuestData.ContainsKey (questId)) {
				sortedDailyQuest.Remove(questId);
				dailyQuestData.Remove (questId);
			}

			questTimer.Remove (questId);

			// 다음 퀘스트 추가
			List<string> questList = new List<string>();
			// Only after a main quest reward, every remaining main id in the same group is
			// gathered and the lowest is listed: rewarding "1012" with "1014" and "1013" left
			// lists "1013".
			foreach(string id in mainQuestData.Keys) {
				if(questType == QuestInfo.QuestType.MainQuest && id.Substring(1, 2) == questId.Substring(1, 2)) {
					questList.Add(id);
				}
			}
			if(questList.Count > 0) {
				questList.Sort((string lhs, string rhs) => lhs.CompareTo(rhs));
				sortedMainQuest.Add(questList[0]);
			}

			// Re-sorting before onSuccess lets listeners such as the quest list read the new
			// order.
			ArrangeQuest();

			if(onSuccess != null)
				onSuccess();

			GameObject obj = PopupContainer.GetPopupUI(UIView.OverlayViewName.reward_list);
			obj.GetComponent<UIView>().OpenUI();
			// The reward popup is filled from the "reward" field of the response.
			obj.GetComponent<RewardList>().SetReward(ExJsonData.GetField(data, "reward"));
			questId = null;
			Singleton<HighLightManager>.GetInstance.CheckMainQuest();
			Singleton<HighLightManager>.GetInstance.CheckDailyQuest();
		}

		void OnFailedQuestReward (string msg) {
			questId = null;
			Debug.Log (msg);
		}

		public void RequestQuestList (OnResponseQuestList response) {
			NetworkManager netMgr = MonoSingletonWithCreate<NetworkManager>.GetInstance;
			
			JsonData data = new JsonData ();
			// The success handler only runs the optional response callback.
			netMgr.RequestProtocol2("quest_list", data, (JsonData d) => {
				if (response != null)
					response ();
			}, OnFailedQuestList, true, true);
		}
		void OnFailedQuestList (string msg) {
			Debug.Log (msg);
		}

	}
}
