/*
 * Holds one pooled floating-text instance: its GameObject, cached transform, optional label and
 * sprite, three animation components, its font type and its creation time.
 */
using System;
using UnityEngine;

public class FontObject
{
	private DateTime _createdAt = DateTime.Now;

	public GameObject objGO { get; set; }

	public Transform objTrans;

	public UILabel objLabel;

	public UISprite objSprite;

	public MoveAnimation objMoveAni;

	public AlphaAnimation objAlphaAni;

	public ScaleAnimation objScaleAni;

	public DateTime CreatedAt
	{
		get
		{
			return this._createdAt;
		}
	}

	public BattleUIInterface.FontType fontType;
}
