/*
 * Ties a pooled projectile to the five behaviour components on the same object: Life, Create,
 * Collider, Hit and Move. Init hands each of them the art and design definitions in turn. It then
 * optionally attaches an effect graphic, which a coroutine keeps pinned to the bullet's position
 * while the bullet is enabled. The graphic goes back to the BattlePool through ReleaseResource.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleBullet : MonoBehaviour, BTSObject
{
	public BattleCharacter Caster { get; set; }

	public BattleTargetQueryResult SrcTarget { get; set; }

	public BattleTargetQueryResult DstTarget { get; set; }

	public CharacterFxInst Graphic { get; set; }

	public bool NonDirectionalPrefab { get; set; }

	public BattleCharacterSkillInst Skill { get; set; }

	public string Name { get; set; }

	public int StartFrame { get; set; }

	/// <summary>
	/// Re-enables every companion component whenever this object is enabled, whatever state they
	/// were left in.
	/// </summary>
	private void OnEnable()
	{
		base.GetComponent<BattleBulletLife>().enabled = true;
		base.GetComponent<BattleBulletCreate>().enabled = true;
		base.GetComponent<BattleBulletCollider>().enabled = true;
		base.GetComponent<BattleBulletHit>().enabled = true;
		base.GetComponent<BattleBulletMove>().enabled = true;
	}

	public void ReleaseResource()
	{
		if (this.Graphic != null)
		{
			MonoSingleton<BattlePool>.GetInstance.DestroyCharacterFx(this.Graphic);
			this.Graphic = null;
		}
	}

	/// <summary>
	/// Waits one frame, then copies the bullet's position onto the graphic each frame until this
	/// component is disabled.
	/// </summary>
	private IEnumerator GraphicUpdate()
	{
		yield return null;
		while (base.enabled)
		{
			this.Graphic.transform.position = base.transform.position;
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// DstTarget must be set before calling, because it decides which character the effect is
	/// fetched for. The components are initialised in a fixed order: Life, Create, Collider, Hit,
	/// Move.
	/// </summary>
	public void Init(BattleCharacter caster, string name, BattleBulletArtDef art, BattleBulletDesignDef design, BattleCharacterSkillInst skill)
	{
		this.Name = name;
		this.Skill = skill;
		base.GetComponent<BattleBulletLife>().Init(art, design, this);
		base.GetComponent<BattleBulletCreate>().Init(art, design, this);
		base.GetComponent<BattleBulletCollider>().Init(art, design, this);
		base.GetComponent<BattleBulletHit>().Init(art, design, this);
		base.GetComponent<BattleBulletMove>().Init(art, design, this);
		// Reset first, so a reused bullet without a prefab keeps no graphic or flag from its
		// previous use.
		this.NonDirectionalPrefab = false;
		this.Graphic = null;
		if (!string.IsNullOrEmpty(art.Prefab))
		{
			// A target at a fixed position has no character to follow, so the effect is fetched
			// for the caster instead.
			CharacterFxInst characterFx = MonoSingleton<BattlePool>.GetInstance.GetCharacterFx(art.Prefab, (!this.DstTarget.HasFixedPosition) ? this.DstTarget.Character : caster);
			// A positive Scale is applied uniformly. Zero or a negative value copies the caster
			// visual's scale instead.
			if (art.Scale > 0f)
			{
				characterFx.transform.localScale = art.Scale * Vector3.one;
			}
			else
			{
				characterFx.transform.localScale = caster.cv.VisualObj.transform.localScale;
			}
			characterFx.transform.localRotation = caster.cv.VisualObj.transform.localRotation;
			this.Graphic = characterFx;
			// Parented without keeping world position, so the next line places it exactly on the
			// bullet.
			characterFx.transform.SetParent(base.transform, false);
			characterFx.transform.localPosition = Vector3.zero;
			this.NonDirectionalPrefab = art.NonDirectionalPrefab;
		}
		if (this.Graphic != null)
		{
			base.StartCoroutine(this.GraphicUpdate());
			// With no Move data the effect plays at once, using the skill owner's view. Otherwise
			// it is left unplayed here.
			if (art.Move == null)
			{
				this.Graphic.Play(skill.Owner.cv, CharacterFxControlListenOption.None, true, true);
			}
		}
	}

	public void UpdateByDelta(float delta)
	{
	}
}
