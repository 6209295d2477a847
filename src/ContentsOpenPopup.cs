/*
 * Announces newly opened content. SetData sets the description and activates a named sibling of
 * the content icon. The UIView hooks play a sound on open, restore, close and cache, and on close
 * they also hide the activated object. Each enable starts a timed block, and RequestClose ignores
 * calls until it ends.
 */
using UnityEngine;
using System.Collections;
using TELRIVIO;
using DarkTonic.MasterAudio;

	public class ContentsOpenPopup : MonoBehaviour
	{
		[SerializeField] private SJLabel Description;
		[SerializeField] private UISprite ContentIcon;

        private bool Blocked;
	    GameObject opendObj;
		private void OnEnable()
		{
            StartCoroutine(BlockForSeconds(Singleton<GeneralInfo>.GetInstance.GetContentOpenPopupCloseTime()));
		}

		public void SetData(string desc, string link)
		{
			Description.SetTextByKey (desc);

			// link is the child name looked up under the icon's parent. If no child matches,
			// nothing is activated and opendObj keeps any object found earlier.
			Transform tr = ContentIcon.transform.parent.Find (link);
		
			if (tr != null)
			{
                opendObj = tr.gameObject;
				opendObj.SetActive(true);
			}
		}

        private void DeactiveObj()
        {
            if (opendObj != null) opendObj.SetActive(false);
        }

        private IEnumerator BlockForSeconds(float time)
        {
            Blocked = true;
            yield return new WaitForSeconds(time);
            Blocked = false;
        }

		private void Awake()
		{
			var view = GetComponent<UIView>();
            view.onOpenUI += PlayOpenSound;
            view.onRestoreUI += PlayOpenSound;
            view.onCloseUI += PlayCloseSound;
            view.onCloseUI += DeactiveObj;
            view.onCacheUI += PlayCloseSound;
            // Plays the sound once when the component wakes, in addition to the onOpenUI hook.
            PlayOpenSound();
		}

        private void PlayOpenSound()
        {
            MasterAudio.PlaySound("Sound_Popup01");
        }

        private void PlayCloseSound()
        {
            MasterAudio.PlaySound("Sound_Popup01");
        }

		public void RequestClose()
		{
            // Closing works only after the GetContentOpenPopupCloseTime delay has passed since the
            // most recent OnEnable.
            if (Blocked) return;
			GetComponent<UIView>().CloseUI();
		}
	}
