/*
 * Object pool for floating battle text, with one pair of available and in-use lists per font type.
 * GetFontObject moves an available object into use, or instantiates that type's prefab when none
 * is free. ReleaseFontObject stops the object's animations, deactivates it and moves it back. The
 * fontType stored at creation is what routes a released object back to the right pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FontPool : MonoSingletonBreakable<FontPool>
{
	[SerializeField]
	private GameObject DamageLabel;

	[SerializeField]
	private GameObject CriticalLabel;

	[SerializeField]
	private GameObject ShieldLabel;

	[SerializeField]
	private GameObject HealLabel;

	[SerializeField]
	private GameObject BuffLabel;

	[SerializeField]
	private GameObject RivalLabel;

	/// <summary>
	/// Each type has its own pair of lists. An object should be in exactly one list of its pair at
	/// a time.
	/// </summary>
	private List<FontObject> _availableDmgFont = new List<FontObject>();

	private List<FontObject> _inUseDmgFont = new List<FontObject>();

	private List<FontObject> _availableCriticalFont = new List<FontObject>();

	private List<FontObject> _inUseCriticalFont = new List<FontObject>();

	private List<FontObject> _availableShieldFont = new List<FontObject>();

	private List<FontObject> _inUseShieldFont = new List<FontObject>();

	private List<FontObject> _availableHealFont = new List<FontObject>();

	private List<FontObject> _inUseHealFont = new List<FontObject>();

	private List<FontObject> _availableBuffFont = new List<FontObject>();

	private List<FontObject> _inUseBuffFont = new List<FontObject>();

	private List<FontObject> _availableRivalFont = new List<FontObject>();

	private List<FontObject> _inUseRivalFont = new List<FontObject>();

	private void Awake()
	{
		this.InitializeSingleton(null);
	}

	/// <summary>
	/// Only the six listed types are handled. Any other value leaves the lists null, so the Count
	/// check throws.
	/// </summary>
	public FontObject GetFontObject(BattleUIInterface.FontType fontType)
	{
		GameObject original = null;
		List<FontObject> list = null;
		List<FontObject> list2 = null;
		switch (fontType)
		{
		case BattleUIInterface.FontType.damage:
			original = this.DamageLabel;
			list = this._availableDmgFont;
			list2 = this._inUseDmgFont;
			break;
		case BattleUIInterface.FontType.critical:
			original = this.CriticalLabel;
			list = this._availableCriticalFont;
			list2 = this._inUseCriticalFont;
			break;
		case BattleUIInterface.FontType.sheild:
			original = this.ShieldLabel;
			list = this._availableShieldFont;
			list2 = this._inUseShieldFont;
			break;
		case BattleUIInterface.FontType.heal:
			original = this.HealLabel;
			list = this._availableHealFont;
			list2 = this._inUseHealFont;
			break;
		case BattleUIInterface.FontType.buff:
			original = this.BuffLabel;
			list = this._availableBuffFont;
			list2 = this._inUseBuffFont;
			break;
		case BattleUIInterface.FontType.rival:
			original = this.RivalLabel;
			list = this._availableRivalFont;
			list2 = this._inUseRivalFont;
			break;
		}
		// Reuses the oldest free object and resets its scale and position. It is still inactive
		// from its release, so activating it is left to the caller.
		if (list.Count != 0)
		{
			FontObject fontObject = list[0];
			list2.Add(fontObject);
			list.RemoveAt(0);
			fontObject.objTrans.localScale = Vector3.one;
			fontObject.objTrans.localPosition = Vector3.zero;
			return fontObject;
		}
		FontObject fontObject2 = new FontObject();
		// A new object is instantiated from the type's prefab and parented under the pool without
		// keeping world position.
		fontObject2.objGO = (UnityEngine.Object.Instantiate(original, Vector3.zero, Quaternion.identity) as GameObject);
		fontObject2.objTrans = fontObject2.objGO.transform;
		fontObject2.objTrans.SetParent(base.transform, false);
		fontObject2.objTrans.localScale = Vector3.one;
		fontObject2.objTrans.localPosition = Vector3.zero;
		// Label and Sprite children are optional. Their fields stay null when the prefab lacks
		// them.
		Transform transform = fontObject2.objGO.transform.Find("Label");
		if (transform != null)
		{
			fontObject2.objLabel = transform.GetComponent<UILabel>();
		}
		Transform transform2 = fontObject2.objGO.transform.Find("Sprite");
		if (transform2 != null)
		{
			fontObject2.objSprite = transform2.GetComponent<UISprite>();
		}
		// ReleaseFontObject calls StopAnimation on all three of these without null checks, so each
		// prefab needs all three components.
		fontObject2.objMoveAni = fontObject2.objGO.GetComponent<MoveAnimation>();
		fontObject2.objScaleAni = fontObject2.objGO.GetComponent<ScaleAnimation>();
		fontObject2.objAlphaAni = fontObject2.objGO.GetComponent<AlphaAnimation>();
		fontObject2.fontType = fontType;
		list2.Add(fontObject2);
		return fontObject2;
	}

	/// <summary>
	/// Each object should be released once. A second release would add it to the available list
	/// twice, and GetFontObject could then hand it out twice.
	/// </summary>
	public void ReleaseFontObject(FontObject po)
	{
		List<FontObject> list = null;
		List<FontObject> list2 = null;
		switch (po.fontType)
		{
		case BattleUIInterface.FontType.damage:
			list = this._availableDmgFont;
			list2 = this._inUseDmgFont;
			break;
		case BattleUIInterface.FontType.critical:
			list = this._availableCriticalFont;
			list2 = this._inUseCriticalFont;
			break;
		case BattleUIInterface.FontType.sheild:
			list = this._availableShieldFont;
			list2 = this._inUseShieldFont;
			break;
		case BattleUIInterface.FontType.heal:
			list = this._availableHealFont;
			list2 = this._inUseHealFont;
			break;
		case BattleUIInterface.FontType.buff:
			list = this._availableBuffFont;
			list2 = this._inUseBuffFont;
			break;
		case BattleUIInterface.FontType.rival:
			list = this._availableRivalFont;
			list2 = this._inUseRivalFont;
			break;
		}
		po.objAlphaAni.StopAnimation();
		po.objMoveAni.StopAnimation();
		po.objScaleAni.StopAnimation();
		po.objGO.SetActive(false);
		list.Add(po);
		list2.Remove(po);
	}
}
