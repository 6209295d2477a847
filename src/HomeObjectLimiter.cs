/*
 * Hides its own GameObject, and the optional highlight object, until the content opens, then shows
 * both. It records the current state in accesbleContent so other code can read it.
 */
using UnityEngine;

public class HomeObjectLimiter : BaseContentsLimiter
{
	public GameObject highlightObject;

	public bool accesbleContent {
		get; private set;
	}
	
	protected override void Initialize ()
	{
		// Runs from the base Awake. Deactivating here does not cancel the level-change
		// subscription made right afterwards, so a later unlock can still reactivate the object.
		bool isUnLocked = Singleton<TELRIVIO.ContentsLimitManager>.GetInstance.IsAccessableContent(ContentToString(contentsType));
		accesbleContent = isUnLocked;
		gameObject.SetActive (isUnLocked);

		if (highlightObject != null)
			highlightObject.SetActive (isUnLocked);
	}

	protected override void UnlockContent ()
	{
		accesbleContent = true;
		gameObject.SetActive (true);
		
		if (highlightObject != null)
			highlightObject.SetActive (true);
	}
}
