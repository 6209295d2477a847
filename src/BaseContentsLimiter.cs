/*
 * Gates a piece of content on player progress. Subclasses set their starting locked or unlocked
 * state in Initialize during Awake, and the component then listens for account level changes. Each
 * change runs CheckUnlockContent, which maps contentsType to a content key, asks
 * ContentsLimitManager whether that content is open, and calls UnlockContent if it is.
 */
using UnityEngine;

public abstract class BaseContentsLimiter : MonoBehaviour
{
	public enum LimitedContents
	{
		ARENA,
		TRAINING,
		TREASUREMARKET,
		SNAPSHOT,
		MISSION,
		DAILY_DUNGEON,
		CONDITION_DUNGEON,
		MONSTER_DUNGEON,
	}

	/// <summary>
	/// Set in the inspector, and read again on every check.
	/// </summary>
	public LimitedContents contentsType;

	protected abstract void Initialize ();
	protected abstract void UnlockContent ();

	void Awake ()
	{
		Initialize ();
		// Subscribing only after Initialize means a subclass has set its first state before any
		// level change can call UnlockContent.
		MonoSingletonWithCreate<PlayerContext>.GetInstance.onAccountLvChange += CheckUnlockContent;
	}

	void OnEnable ()
	{

	}

	void OnDestroy ()
	{
		// HasInstance is checked first, so teardown does not go through GetInstance when no
		// PlayerContext exists.
		if (MonoSingletonWithCreate<PlayerContext>.HasInstance)
		{
			MonoSingletonWithCreate<PlayerContext>.GetInstance.onAccountLvChange -= CheckUnlockContent;
		}
	}

	public void CheckUnlockContent ()
	{
		// UnlockContent runs on every level change while the content is open, not just the first
		// time, so overrides must tolerate repeated calls.
		if (Singleton<TELRIVIO.ContentsLimitManager>.GetInstance.IsAccessableContent(ContentToString(contentsType)))
		{
			UnlockContent ();
		}
	}

	//Get ContentsKey from TELRIVIO.ContentLevelLimitInfo
	protected string ContentToString(LimitedContents content)
	{
		switch(content)
		{
		case LimitedContents.ARENA:					return TELRIVIO.ContentLevelLimitInfo.KEY_ARENA;
		case LimitedContents.TRAINING:				return TELRIVIO.ContentLevelLimitInfo.KEY_TRANING;
		case LimitedContents.TREASUREMARKET:		return TELRIVIO.ContentLevelLimitInfo.KEY_TREASUREMARKET;
		case LimitedContents.DAILY_DUNGEON:			return TELRIVIO.ContentLevelLimitInfo.KEY_DAILY;
		case LimitedContents.CONDITION_DUNGEON:		return TELRIVIO.ContentLevelLimitInfo.KEY_CONDITION;
		case LimitedContents.MONSTER_DUNGEON:		return TELRIVIO.ContentLevelLimitInfo.KEY_MONSTER;
		case LimitedContents.SNAPSHOT:				return TELRIVIO.ContentLevelLimitInfo.KEY_SNAPSHOT;
		case LimitedContents.MISSION:				return TELRIVIO.ContentLevelLimitInfo.KEY_MISSION;
		}
		// Only values outside the eight named members reach this line. A null key here would make
		// Dictionary.ContainsKey throw ArgumentNullException inside IsAccessableContent.
		return null;
	}
}
