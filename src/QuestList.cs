/*
 * Builds the scrollable list of quest cards for one quest type, chosen by the serialized type
 * field. The list is rebuilt on every enable and each time QuestManager raises onSuccess: old
 * cards are destroyed, one clone of baseQuestCard is made per quest index and placed under
 * gridTrans, noList shows when there are none, and the grid then repositions and resets the scroll
 * view. The popup sound plays on open, restore, close and cache events of the attached UIView.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TELRIVIO;

public class QuestList : MonoBehaviour {

	[SerializeField]
	GameObject baseQuestCard;
	[SerializeField]
	UIGrid baseGrid;
	[SerializeField]
	UnityEngine.Transform gridTrans;
	[SerializeField]
	QuestInfo.QuestType type = QuestInfo.QuestType.DailyQuest;
	[SerializeField]
	UIScrollView scrollView;
	[SerializeField]
	GameObject noList;
	int questCount;
	List<GameObject> questCards;

	void Awake () {
		// Subscribed here and removed in OnDestroy, which checks HasInstance first so teardown
		// does not go through GetInstance.
		MonoSingletonWithCreate<QuestManager>.GetInstance.onSuccess += SetQuest;

		questCards = new List<GameObject> ();
		UIView ui = gameObject.GetComponent<UIView> ();
		ui.onOpenUI += PlayOpenSound;
		ui.onRestoreUI += PlayOpenSound;
		ui.onCloseUI += PlayCloseSound;
		ui.onCacheUI += PlayCloseSound;

		PlayOpenSound ();
	}

	void OnDestroy () {
		if (MonoSingletonWithCreate<QuestManager>.HasInstance)
			MonoSingletonWithCreate<QuestManager>.GetInstance.onSuccess -= SetQuest;
	}

	void PlayOpenSound() {
		MasterAudio.PlaySound("Sound_Popup01");
	}

	void PlayCloseSound() {
		MasterAudio.PlaySound("Sound_Popup01");
	}

	void OnEnable () {
		SetQuest ();

		if(type == QuestInfo.QuestType.DailyQuest){
			Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.dailyquest);
		} else {
			Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.achievement);
		}
	}

	public void SetQuest () {
		QuestManager mgr = MonoSingletonWithCreate<QuestManager>.GetInstance;
		questCount = mgr.GetQuestAmount(type);

		// Old cards go through DestroyImmediate so they are no longer grid children when the grid
		// repositions later in this same call.
		for(int i = 0; i < questCards.Count; i ++){
			questCards[i].SetActive(false);		
			DestroyImmediate(questCards[i]);
		}
		questCards = new List<GameObject>();

		for(int i = 0; i < questCount; i ++){
			InstantiateQuestCrad(mgr.GetQuestInfo(i, type));
		}

		noList.SetActive (questCount == 0);

		// Resetting the scroll view after the reposition puts a rebuilt list back at its start.
		baseGrid.onReposition = scrollView.ResetPosition;
		baseGrid.repositionNow = true;
	}

	void InstantiateQuestCrad(QuestInfo questInfo){
		GameObject card = Instantiate(baseQuestCard, Vector3.zero, Quaternion.identity) as GameObject;
		questCards.Add(card);
		card.gameObject.SetActive (true);

		QuestCard component = card.GetComponent<QuestCard> ();
		component.SetQuest (questInfo);

		// SetParent keeps the world transform by default, so the local scale is set back to one
		// afterwards.
		card.transform.SetParent(gridTrans);
		card.transform.localScale = Vector3.one;
	}

}
