/*
 * Looks up the gold needed to raise a skill, from a loaded table that maps each SkillType name to
 * an array indexed by current level minus one.
 */
using UnityEngine;
using System;
using LitJson;

namespace TELRIVIO
{
	public class SkillLevelGoldInfo : BaseJsonIO<SkillLevelGoldInfo>
	{
		public enum SkillType
		{
			ActiveSkill01, 
			PassiveSkill01,
			PassiveSkill02,
			PassiveSkill03
		}

		// ファイル名, キー名！
		public static readonly string FILE_NAME = "SkillLevelGoldInfo";


		public SkillLevelGoldInfo() { Load(FILE_NAME);	}

		// 使用メソッド ---------------------
		public int GetRequireGoldAmount(int currentSkillLevel, SkillType skillType)
		{
			if (currentSkillLevel <= 0) return 0;

			JsonData skillData = data.GetField(skillType.ToString());

			// Level 3 reads element 2. An array of only 2 entries fails this check, so the method
			// logs an error and returns 999999999.
			if (skillData.Count <= currentSkillLevel-1)
			{
				Debug.LogError(string.Format( "Skill level is out of index: {0}, lv: {1}",skillType.ToString(),currentSkillLevel ));
				return 999999999;
			}
			
			return (int)skillData[currentSkillLevel-1];
		}
	}
}
