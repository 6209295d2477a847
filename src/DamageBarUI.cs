/*
 * Floating health, shield and stiffness bars plus a grid of buff icons for one battle character.
 * InitDamageBar binds the character and camera, or immediately calls OnPhaseEnd if the character
 * is dead or inactive. While bound, Update recomputes all three fills, follows the character on
 * screen and re-sorts draw depth among its teammates. Buff icons are added and removed per skill
 * id and index, kept in three collections that must stay in step. ResetBuffs destroys all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DamageBarUI : MonoBehaviour
{
	[SerializeField]
	private UIProgressBar HpBar;

	private Transform HpBarTrans;

	private GameObject HpBarGO;

	[SerializeField]
	private UIProgressBar ShieldBar;

	private Transform ShieldBarTrans;

	private GameObject ShieldBarGO;

	[SerializeField]
	private UIProgressBar StiffBar;

	private Transform StiffBarTrans;

	private GameObject StiffBarGO;

	private BattleCharacter bc;

	private Transform bcTrans;

	[SerializeField]
	private UISprite barBackground;

	[SerializeField]
	private UISprite HpSprite;

	[SerializeField]
	private UISprite SheildSprite;

	[SerializeField]
	private UISprite StiffSprite;

	[SerializeField]
	private UISprite element;

	private bool Initialized;

	private Camera uiCamera;

	private float HpValue;

	private float remainAbsorb;

	private float totalAbsorb;

	private float ShieldValue;

	private float StiffValue;

	private List<GameObject> buffIcons = new List<GameObject>();

	private List<UITexture> buffIconTexs = new List<UITexture>();

	[SerializeField]
	private Transform buffIconGrid;

	[SerializeField]
	private UISprite statTypeSprite;

	private Transform statTypeTrans;

	[SerializeField]
	private Vector3 statTypeSpriteOffset;

	[SerializeField]
	private Vector3 offSet;

	/// <summary>
	/// Skill id, then skill index, then the icon objects created for that pair. AddBuffIcon keeps
	/// at most one live icon per pair.
	/// </summary>
	private Dictionary<string, Dictionary<int, List<GameObject>>> idToBuffIcon = new Dictionary<string, Dictionary<int, List<GameObject>>>();

	private void Update()
	{
		if (this.Initialized)
		{
			this.HpValue = this.bc.Stat.Hp.Value() / this.bc.Stat.MaxHp.Value();
			this.HpBar.value = this.HpValue;
			this.HpBar.alpha = 1f;
			this.remainAbsorb = 0f;
			this.totalAbsorb = 0f;
			this.bc.Buffs.Buffs.ForEach(delegate(BattleCharacterBuffInst inst)
			{
				this.remainAbsorb += inst.RemainAbsorb;
			});
			this.bc.Buffs.Buffs.ForEach(delegate(BattleCharacterBuffInst inst)
			{
				this.totalAbsorb += inst.GetAbsorbAmount();
			});
			// With no remaining absorb the shield shows empty, which also avoids dividing by a
			// zero total. For example, 30 remaining of 120 total gives 0.25.
			if (this.remainAbsorb == 0f)
			{
				this.ShieldValue = 0f;
			}
			else
			{
				this.ShieldValue = this.remainAbsorb / this.totalAbsorb;
			}
			this.ShieldBar.value = this.ShieldValue;
			this.ShieldBar.alpha = 1f;
			this.StiffValue = this.bc.Stat.Stiff.Value() / this.bc.Stat.StiffMax.Value();
			this.StiffBar.value = this.StiffValue;
			this.StiffBar.alpha = 1f;
			// The bar is re-placed every frame over the character's Top transform, shifted by
			// offSet.
			BattleUIInterface.SetPosToNGUILocalPos(base.transform, this.bcTrans, this.uiCamera, this.offSet);
			// Teammates are sorted right to left by world x, and this character's index is
			// doubled. Index 2 gives background depth 4 and fills depth 5, so bars of characters
			// further left draw on top. A character missing from Formation gets index -1, giving
			// depth -2.
			int num = (from t in this.bc.Team.Formation
			orderby t.transform.position.x descending
			select t).ToList<BattleCharacter>().FindIndex((BattleCharacter obj) => obj == this.bc) * 2;
			this.barBackground.depth = num;
			this.HpSprite.depth = num + 1;
			this.SheildSprite.depth = num + 1;
			this.StiffSprite.depth = num + 1;
			this.element.depth = num + 1;
		}
	}

	/// <summary>
	/// Caches each bar's parent object and the UI camera of the selected BattleManager UI. The
	/// player flag picks the ally or enemy health sprite.
	/// </summary>
	public void InitDamageBar(BattleCharacter _bc, bool player)
	{
		this.bc = _bc;
		this.HpBarTrans = this.HpBar.transform.parent;
		this.HpBarGO = this.HpBarTrans.gameObject;
		this.ShieldBarTrans = this.ShieldBar.transform.parent;
		this.ShieldBarGO = this.ShieldBarTrans.gameObject;
		this.StiffBarTrans = this.StiffBar.transform.parent;
		this.StiffBarGO = this.StiffBarTrans.gameObject;
		this.bcTrans = this.bc.Top;
		this.uiCamera = MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI.uiCamera;
		if (player)
		{
			this.HpSprite.spriteName = "AllyHpGage";
		}
		else
		{
			this.HpSprite.spriteName = "EnemyHpGage";
		}
		// The stat-type sprite name is built from the stat looked up by hero id.
		this.statTypeSprite.spriteName = "Hero_StatType_" + Singleton<IOCharacterBaseInfo>.GetInstance.GetStat(_bc.heroInfo.heroId.ToString());
		this.statTypeSprite.gameObject.SetActive(true);
		this.statTypeTrans = this.statTypeSprite.transform;
		this.Initialized = true;
		BattleUIInterface.SetPosToNGUILocalPos(base.transform, this.bcTrans, this.uiCamera, this.offSet);
		// Dead, corpse or inactive characters are unbound at once, so the bar never shows for
		// them.
		if (this.bc.sm.IsStateOf(BattleCharacterSM.State.Dead) || this.bc.sm.IsStateOf(BattleCharacterSM.State.Corpse) || !this.bc.gameObject.activeInHierarchy)
		{
			this.Initialized = false;
			this.OnPhaseEnd();
		}
		else
		{
			base.gameObject.SetActive(true);
		}
	}

	public void OnDamage(BattleDamageResult result)
	{
	}

	/// <summary>
	/// Does nothing when a live icon already exists for this id and index, so repeated adds for the
	/// same buff do not stack.
	/// </summary>
	public void AddBuffIcon(string id, int skillIndex)
	{
		if (!this.idToBuffIcon.ContainsKey(id))
		{
			this.idToBuffIcon.Add(id, new Dictionary<int, List<GameObject>>());
		}
		if (this.idToBuffIcon[id].ContainsKey(skillIndex) && this.idToBuffIcon[id][skillIndex].Count != 0)
		{
			return;
		}
		GameObject gameObject = new GameObject();
		Transform transform = gameObject.transform;
		transform.SetParent(this.buffIconGrid);
		transform.localScale = Vector3.one;
		UITexture uitexture = gameObject.AddComponent<UITexture>();
		uitexture.depth = 50;
		// skillIndex is cast to IOSkillInfo.SkillType to choose which icon of the skill to load.
		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.SKILL, Singleton<IOSkillInfo>.GetInstance.GetIcon(id, (IOSkillInfo.SkillType)skillIndex), uitexture);
		gameObject.SetActive(true);
		if (!this.idToBuffIcon[id].ContainsKey(skillIndex))
		{
			this.idToBuffIcon[id].Add(skillIndex, new List<GameObject>());
		}
		this.idToBuffIcon[id][skillIndex].Add(gameObject);
		this.buffIcons.Add(gameObject);
		this.buffIconTexs.Add(uitexture);
		this.Reposition();
	}

	/// <summary>
	/// Missing id, missing index or an empty list are all silent no-ops. Otherwise the oldest icon
	/// for the pair is removed from all three collections and destroyed.
	/// </summary>
	public void RemoveBuffIcon(string id, int skillIndex)
	{
		if (!this.idToBuffIcon.ContainsKey(id))
		{
			return;
		}
		if (!this.idToBuffIcon[id].ContainsKey(skillIndex))
		{
			return;
		}
		if (this.idToBuffIcon[id][skillIndex].Count == 0)
		{
			return;
		}
		GameObject gameObject = this.idToBuffIcon[id][skillIndex][0];
		gameObject.SetActive(false);
		this.idToBuffIcon[id][skillIndex].Remove(gameObject);
		this.buffIcons.Remove(gameObject);
		this.buffIconTexs.Remove(gameObject.GetComponent<UITexture>());
		UnityEngine.Object.Destroy(gameObject);
		this.Reposition();
	}

	/// <summary>
	/// Lays icons out four per row, 105 units apart. The x offsets run from -105 to 210 and rows
	/// step upward. Index 5 lands at (0, 105). Positions come from the list index, so inactive
	/// icons still hold their slot.
	/// </summary>
	private void Reposition()
	{
		for (int i = 0; i < this.buffIcons.Count; i++)
		{
			if (this.buffIcons[i].gameObject.activeInHierarchy)
			{
				this.buffIcons[i].transform.localPosition = new Vector3((float)(i % 4 - 1) * 105f, (float)(i / 4) * 105f, 0f);
			}
		}
	}

	/// <summary>
	/// Unbinds the character and hides the bar. Buff icons are left in place, so clearing them
	/// needs ResetBuffs.
	/// </summary>
	public void OnPhaseEnd()
	{
		this.Initialized = false;
		this.bc = null;
		this.HpBarTrans = null;
		this.HpBarGO = null;
		this.ShieldBarTrans = null;
		this.ShieldBarGO = null;
		this.StiffBarTrans = null;
		this.StiffBarGO = null;
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// Destroys every icon and empties all three collections together, keeping them in step.
	/// </summary>
	public void ResetBuffs()
	{
		this.buffIcons.ForEach(delegate(GameObject go)
		{
			go.SetActive(false);
			UnityEngine.Object.Destroy(go);
		});
		this.buffIconTexs.Clear();
		this.idToBuffIcon.Clear();
		this.buffIcons.Clear();
	}
}
