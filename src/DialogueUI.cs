/*
 * Shows a paged dialogue in front of a camera, using one shared UI instance that is built from a
 * loaded asset the first time it is needed. ShowUI attaches that instance to the camera, stores
 * the auto mode and a fallback speaker id, and activates it. The ShowInBattle coroutines then call
 * GoToNext once and wait until endDialgue becomes true. Each GoToNext fills one page through SetUI
 * and advances the page counter; in auto mode it also schedules the next call through ReserveNext.
 * Running out of pages, or calling Skip, deactivates the object, and OnDisable resets the state so
 * the next show starts again at page zero.
 */
using UnityEngine;
using TELRIVIO;
using System.Collections;

/// <summary>
/// Dialogue UI.
/// </summary>
public class DialogueUI : MonoBehaviour
{
	[SerializeField]
	private UITexture	imageTexture01;
	[SerializeField]
	private UITexture	imageTexture02;
	
	[SerializeField]
	private UILabel	textLabel01;
	[SerializeField]
	private UILabel	textLabel02;

	[SerializeField]
	private UILabel	speakerNameLabel;

	/// <summary>
	/// The one shared instance. InitDialogue creates it lazily and never replaces it, so every
	/// static entry point acts on this same object.
	/// </summary>
	private static DialogueUI _instance;

	private DialogueInfo.Dialogue	dialogue;

	/// <summary>
	/// Speaker id used for any page whose own character id is empty.
	/// </summary>
	private string	variableCharacterID;

	private int	page;

	private bool autoMode;

	private bool endDialgue;

	private static void InitDialogue(Camera targetCam)
	{
		if(_instance == null) {
			// UI 데이터 확보.
			GameObject asset = HomeUILoadManager.GetUIAsset("dialogue");
			
			// 인스턴스 생성후 핸들 확보.
			GameObject g = GameObject.Instantiate(asset) as GameObject;
			_instance = g.GetComponent<DialogueUI>();
		}

		// The instance is re-parented on every call, so a reused instance follows the camera
		// passed in now. Zero position and unit scale undo any offset or scale left over from its
		// earlier parent.
		_instance.transform.parent = targetCam.transform;
		_instance.transform.localPosition = Vector3.zero;
		_instance.transform.localScale = Vector3.one;
	}
	
	/// <summary>
	/// Shows the UI.
	/// </summary>
	/// <returns><c>true</c>, if UI was shown, <c>false</c> otherwise.</returns>
	/// <param name="targetCam">Target cam.</param>
	/// <param name="dialogue">Dialogue.</param>
	/// <param name="autoMode">If set to <c>true</c> auto mode.</param>
	/// <param name="panelDepth">Panel depth.</param>
	public static bool ShowUI(Camera targetCam, DialogueInfo.Dialogue dialogue, int variableCharacter, bool autoMode, int panelDepth)
	{
		if(dialogue == null) {
			return false;
		}

		InitDialogue(targetCam);
		_instance.autoMode = autoMode;
		// A value of 0 means no fallback speaker, which is stored as an empty string; for example,
		// 1203 becomes "1203".
		_instance.variableCharacterID = variableCharacter == 0 ? string.Empty : variableCharacter.ToString();
		_instance.SetDialogData(dialogue);
		
		_instance.gameObject.GetComponent<UIPanel>().depth = panelDepth;
		
		return true;
	}

	public static IEnumerator ShowInBattle(Camera targetCam, string stageid, int phase, bool isStart, int frontHero, bool autoMode)
	{

		// Stage dialogue plays only while the stage has never been cleared; any clear count above
		// zero skips it entirely.
		if(PlayRecords.GetInstance.GetStageClearCount(stageid) > 0) {
			yield break;
		}

		if(ShowUI(targetCam, DialogueInfo.GetInstance.GetDialogue(stageid, phase, isStart), frontHero, autoMode, 9) == false) {
			yield break;
		}

		// Shows page 0 right away. Later pages come from outside calls to GoToNext, or from
		// ReserveNext in auto mode.
		_instance.GoToNext();
		while(!_instance.endDialgue) {
			yield return null;
		}

		yield break;
	}
	
	public static IEnumerator ShowInBattle(Camera targetCam, string stageid, string key, int frontHero, int panelDepth)
	{
		if(ShowUI(targetCam, DialogueInfo.GetInstance.GetCinematicDialogue(stageid, key), frontHero, false, panelDepth) == false) {
			yield break;
		}
		
		_instance.GoToNext();
		while(!_instance.endDialgue) {
			yield return null;
		}
	}

	private IEnumerator ReserveNext(float time)
	{
		yield return new WaitForSeconds(time);
		GoToNext();
	}
	
	/// <summary>
	/// Goes to next.
	/// </summary>
	public void GoToNext()
	{
		if(autoMode) {
			// Cancels a pending timed advance, so a manual advance is not followed by a second one
			// when the old timer fires. Stopping by name works because the coroutine is started by
			// the same string name.
			StopCoroutine("ReserveNext");
		}

		DialogueInfo.Dialogue.Data data = dialogue.GetDialogueData(page);

		if(data != null) {
			SetUI(data.character_id, data.text, data.position);
			++page;
			
			if(autoMode) {
				StartCoroutine("ReserveNext", GeneralInfo.GetInstance.GetDialogueAutoPassTime());
			}
		} else {
			// Null data means page has moved past the last entry. The ShowInBattle wait loops end
			// on this flag, and deactivating the object triggers the reset in OnDisable.
			endDialgue = true;
			gameObject.SetActive(false);
		}
	}

	
	/// <summary>
	/// Sets the dialog data.
	/// </summary>
	/// <param name="set_dialogue">Dialogue.</param>
	private void SetDialogData(DialogueInfo.Dialogue set_dialogue)
	{
		dialogue = set_dialogue;	
		
		gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Sets the UI.
	/// </summary>
	/// <param name="cid">Cid.</param>
	/// <param name="key">Text.</param>
	/// <param name="position">Position.</param>
	private void SetUI(string cid, string key, string position)
	{
		string text = key;
		// A page with no character id falls back to the id passed to ShowUI.
		if(string.IsNullOrEmpty(cid)) {
			cid = variableCharacterID;
		}

		// Any position other than exactly "Left" uses the second texture and the second label.
		if(position == "Left") {
			imageTexture01.mainTexture = null;

			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.DIALGUE, IOCharacterBaseInfo.GetInstance.GetIcon(cid), imageTexture01);

			// If the dialogue-sized icon left the texture empty, the general character icon is
			// loaded into the same texture instead.
			if(imageTexture01.mainTexture != null) {
				imageTexture01.width = 512;
				imageTexture01.height = 512;
			}
			else {
				MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, IOCharacterBaseInfo.GetInstance.GetIcon(cid), imageTexture01);
				
				if(imageTexture01 != null) {
					imageTexture01.width = 512;
					imageTexture01.height = 512;
				}
			}

			imageTexture01.enabled = true;
			imageTexture02.enabled = false;

			textLabel01.text = text;
			textLabel02.text = string.Empty;
		}
		else {
			string icon = IOCharacterBaseInfo.GetInstance.GetIcon(cid);

			imageTexture02.mainTexture = null;

			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.DIALGUE, icon, imageTexture02);

			if(imageTexture02.mainTexture != null) {
				imageTexture02.width = 512;
				imageTexture02.height = 512;
			}
			else {
				MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, IOCharacterBaseInfo.GetInstance.GetIcon(cid), imageTexture02);

				if(imageTexture02 != null) {
					imageTexture02.width = 512;
					imageTexture02.height = 512;
				}
			}

			imageTexture01.enabled = false;
			imageTexture02.enabled = true;

			textLabel01.text = string.Empty;
			textLabel02.text = text;
		}

		speakerNameLabel.text = Locale.GetInstance.GetValue(IOCharacterBaseInfo.GetInstance.GetName(cid));
	}

	private void OnEnable()
	{
		// Clears the end flag each time the object is activated. SetDialogData activates it before
		// the first GoToNext, so the wait loops start out false.
		endDialgue = false;
	}
	
	/// <summary>
	/// Wipes the per-show state so a reused instance never continues an old dialogue or shows an
	/// old portrait.
	/// </summary>
	private void OnDisable()
	{
		dialogue = null;

		variableCharacterID = string.Empty;

		page = 0;
		autoMode = false;

		imageTexture01.mainTexture = null;
		imageTexture02.mainTexture = null;
	}

	public static void Skip()
	{
		_instance.endDialgue = true;
		_instance.gameObject.SetActive(false);
	}
}
