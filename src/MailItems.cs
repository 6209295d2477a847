/*
 * Scroll-list data source that creates one MailItem row per received mail. It keeps mailItems in
 * mail-index order, so an index passed to OpenMail or NextMail maps to a row. ChangeReadingMail
 * records the row last clicked.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;

public class MailItems : BaseCustomScrollItem {
	public UIScrollView scrollview;
	public MailUI mailUI;
	public MailUI.MailType mailType;
	
	[SerializeField] GameObject scrollItem;
	
	List<GameObject> mailItems = new List<GameObject>();
	
	MailItem readingMail;
	
	/// <summary>
	/// Builds a row only for indices below the mail count; null tells the scroll view there are no
	/// more rows.
	/// </summary>
	public override GameObject GetNextContents(int index) {
		var dataCount = GetDataCount();
		if (index < dataCount) {
			GameObject go = Instantiate(scrollItem, Vector3.zero, Quaternion.identity) as GameObject;
			var comp = go.GetComponent<UIDragScrollView>();
			comp.scrollView = scrollview;
			
			SetContent(go, index);
			return go;
		}
		return null;
	}
	
	void SetContent(GameObject itemObject, int mailIndex) {
		itemObject.SetActive(true);
		
		MailItem mailItem = itemObject.GetComponent<MailItem>();
		
		var info = mailUI.GetMailInfo(mailIndex);
		
		mailItems.Add(itemObject);
		mailItem.SetMailItem(mailIndex, ChangeReadingMail);
	}
	
	void ChangeReadingMail(MailItem mail) {
		if (readingMail != null) readingMail.LoseSelectedState();
		readingMail = mail;
	}
	
	public override int GetDataCount() {
		return mailUI.ReceivedMailCount();
	}
	
	
	public void OpenMail(int mailIndex) {
		if (mailItems.Count > mailIndex) {
			mailItems[mailIndex].GetComponent<MailItem>().OnClick();
		}
	}
	
	/// <summary>
	/// Expects indexs in ascending order: each earlier removal shifts the later rows down by one,
	/// so i is subtracted. For example, [2,5] removes row 2 and then row 4, which was row 5.
	/// Out-of-range entries are skipped, and the remaining rows are renumbered to their new
	/// positions.
	/// </summary>
	public void DeleteMailItems(int[] indexs) {
		// remove game object
		var removedGOs = new List<GameObject>();
		for (int i = 0; i < indexs.Length; ++i) {
			var mailIndex = indexs[i] - i;
			if (mailIndex < 0 || mailIndex > mailItems.Count - 1) {
				continue;
			}
			removedGOs.Add(mailItems[mailIndex]);
			mailItems.Remove(mailItems[mailIndex]);
		}
		customScrollView.RemoveItems(removedGOs.ToArray());
		
		// update index
		for (int i = 0; i < mailItems.Count; ++i) {
			if (mailItems[i] == null)
				continue;
			var item = mailItems[i].GetComponent<MailItem>();
			if (item == null) {
				Debug.LogWarningFormat("mainitem component is null");
			}
			else {
				item.ResetMailIndex(i);
			}
		}
		// remove mailitem
		mailItems.RemoveAll(go => go == null);
	}
	
	public void NextMail(int nextIndex) {
		var go = mailItems[nextIndex];
		var item = go.GetComponent<MailItem>();
		item.OnClick();
		
		var dataCount = GetDataCount();
		// Scrolls the view by a fixed amount only when there are more than 4 mails and the scroll
		// bar is not yet at its end.
		if (dataCount > 4 && scrollview.verticalScrollBar.value < 0.99f) {
			scrollview.Scroll(-1.8f);
		}
		
	}
	
	/// <summary>
	/// Refreshes every row's remaining time each time the list is shown.
	/// </summary>
	void OnEnable() {
		// update remain time
		if (mailItems != null) {
			for (int i = 0; i < mailItems.Count; ++i) {
				mailItems[i].GetComponent<MailItem>().UpdateDate();
			}
		}
	}
	
	
	void OnDestroy() {
		scrollItem = null;
		mailItems.Clear();
		mailItems = null;
		readingMail = null;
	}
}
