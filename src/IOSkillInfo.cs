/*
 * Serves per-hero skill text from the SkillBaseInfo JSON. The constructor loads the file and
 * resets the shared cache. GetSkill lazily parses one hero's entry into a SkillBaseInfoInst and
 * picks a slot, and the four field getters each read one field of that Skill. Each entry is parsed
 * once and reused on later calls.
 */
using UnityEngine;

using System.Collections.Generic;
using LitJson;

public class IOSkillInfo : BaseJsonIO<IOSkillInfo>
{
	#region Contruct

	private static readonly string FILE_NAME = "SkillBaseInfo";
	
	public IOSkillInfo()
	{
		Load(FILE_NAME);
		// instPool is static, so each construction replaces the cache shared by all instances.
		instPool = new Dictionary<string, SkillBaseInfoInst>();
	}
	#endregion

	#region Local Inst. & Class

	public class SkillBaseInfoInst
	{
		public Skill Auto_Skill1;
		public Skill Auto_Skill2;
		public Skill Auto_Skill3;
		public Skill Ultimate_Skill;
	}

	public class Skill
	{
		public string Description;
		public string Icon;
		public string Name;
		public List<List<DesignFactorItem>> Desc_Parameter;
	}

	/// <summary>
	/// Ultimate_Skill is 0 and the auto slots are 1 to 3; Invalid or any other value reaches the
	/// default case of GetSkill.
	/// </summary>
	public enum SkillType
	{
		Invalid = -1,
		Auto_Skill1 = 1,
		Auto_Skill2 = 2,
		Auto_Skill3 = 3,
		Ultimate_Skill = 0
	} ;
	#endregion

	#region Local Variables

	private static Dictionary<string, SkillBaseInfoInst> instPool;
	#endregion

	#region Local Method

	private void LoadData(string id)
	{
		// An unknown id adds nothing here, so the ContainsKey check in GetSkill is what reports
		// it.
		if (!instPool.ContainsKey(id))
		{
            var field = data.GetField(id);
            if (field == null)
            {
                return;
            }
            // The entry is written back to JSON text so that JsonMapper can map it onto the typed
            // class by field name.
            instPool.Add(id,LitJson.JsonMapper.ToObject<SkillBaseInfoInst>(field.ToJson()));
		}
	}

	public  Skill GetSkill(string id, SkillType skillType)
	{
		LoadData(id);
		if (!instPool.ContainsKey(id))
		{
			Debug.LogError(string.Format("{0} is Unappropriate Hero ID", id));
			return null;
		}
		switch (skillType)
		{
			case SkillType.Auto_Skill1:
				return instPool[id].Auto_Skill1;
			case SkillType.Auto_Skill2:
				return instPool[id].Auto_Skill2;
			case SkillType.Auto_Skill3:
				return instPool[id].Auto_Skill3;
			case SkillType.Ultimate_Skill:
				return instPool[id].Ultimate_Skill;
			default:
				Debug.LogError(string.Format("{0} is Unappropriate Hero ID", id));
				return null;
		}
	}

	public string GetName(string id, SkillType skillType)
	{
		var skill = GetSkill(id, skillType);

		return skill.Name;
	}
    
	public  string GetDesc(string id, SkillType skillType)
	{
		var skill = GetSkill(id, skillType);

		return skill.Description;
	}

	public string GetIcon(string id, SkillType skillType)
	{
		var skill = GetSkill(id , skillType);

		return skill.Icon;
	}

	public List<List<DesignFactorItem>> GetDescParameter(string id, SkillType skillType)
	{
		var skill = GetSkill(id, skillType);

		return skill.Desc_Parameter;
	}

	#endregion
}
