/*
 * Holds a unit's combat stats as public float fields. All bulk operations, including JSON loading,
 * default filling, dumping, filtering and arithmetic, walk those fields through reflection. Adding
 * a public float field therefore includes it everywhere automatically, while every public field
 * must stay a float for the casts to work.
 */
using LitJson;
using System.Collections.Generic;
using System.Reflection;

namespace	TELRIVIO
{
	public class CommonStats
	{
		public float	Accuracy; // 명중
		public float	Attack; // 공격
		public float	AttackStiff; // 공격경직
		public float	CriticalRate; // 치명타
		public float	Defence; // 방어력
		public float	Evasion; // 회피
		public float	ExtraCriticalDamage; // 치명타 추가피해
		public float	Hp; // 체력
		public float	StiffMax; // 경직치
		public float	StiffRecovery; // 경직회복
		public float	StiffReduce; // 경직감소
		public float	StiffTime; // 경직시간
		
		public float   AttackDelay; // 공격시간
		public float   AttackRange; // 공격범위
		public float   AttackSpeed; // 공격속도
		public float   MoveSpeed; // 이동속도

		public float	PenetrationRatio; // 적용 방어력 감소(비율)
		public float	PenetrationStatic; // 적용 방어력 감소(고정 수치)

		public float RoundRecovery; // 라운드마다 회복되는 hp
		public float RoundRecoveryMp; // 라운드마다 회복되는 Mp

		/// <summary>
		/// Each field takes the JSON value of the same name, or defaultValue when it is absent.
		/// Restriction is then applied.
		/// </summary>
		public CommonStats(JsonData data, float defaultValue)
		{
			FieldInfo[]	infos = GetType().GetFields();
			
			foreach (FieldInfo info in infos)
			{
				if (ExJsonData.HasField(data, info.Name))
					info.SetValue(this, (float)ExJsonData.GetField(data, info.Name));
				else
					info.SetValue(this, defaultValue);
			}

			Restriction();
		}

		/// <summary>
		/// All fields remain at 0.
		/// </summary>
		public CommonStats()
		{
		}
	
		/// <summary>
		/// Unlike the JSON constructor, this does not apply Restriction.
		/// </summary>
		public CommonStats(float defaultValue)
		{
			FieldInfo[]	infos = GetType().GetFields();
			
			foreach (FieldInfo info in infos)
				info.SetValue(this, defaultValue);
		}

		/// <summary>
		/// Produces one "Name:value" line per field, in reflection order.
		/// </summary>
		public static string	StatsToString(CommonStats stats)
		{
			FieldInfo[]	infos = stats.GetType().GetFields();
			string	value = string.Empty;
			
			foreach (FieldInfo info in infos)
				value += info.Name + ":" + ((float)info.GetValue(stats)).ToString() + "\n";
			
			return value;
		}

		/// <summary>
		/// Keeps only nonzero fields, including negative ones, keyed by field name.
		/// </summary>
		public	Dictionary<string, float>	GetAvailablStatValues()
		{
			Dictionary<string, float>	stats = new Dictionary<string, float>();
			
			FieldInfo[]	infos = GetType().GetFields();
			
			foreach (FieldInfo info in infos)
			{
				float	v = (float)info.GetValue(this);
				
				if (v != 0)
					stats.Add(info.Name, v);
			}
			
			return stats;
		}

		/// <summary>
		/// Gives display strings for selected positive stats. Rates are scaled by 100: CriticalRate
		/// 0.15 becomes "15.0%", while Accuracy 0.253 becomes "25.3" with no percent sign.
		/// PenetrationStatic is included whenever it is nonzero, even when negative.
		/// </summary>
		public Dictionary<string, string>	GetAvailablStatStrings()
		{
			Dictionary<string, string>	stats = new Dictionary<string, string>();

			if (Accuracy > 0)
				stats.Add("Accuracy", (Accuracy * 100f).ToString("0.0"));
			if (Attack > 0)
				stats.Add("Attack", Attack.ToString());
			if (CriticalRate > 0)
				stats.Add("CriticalRate", (CriticalRate * 100f).ToString("0.0") + "%");
			if (Defence > 0)
				stats.Add("Defence", Defence.ToString());
			if (Evasion > 0)
				stats.Add("Evasion", (Evasion * 100f).ToString("0.0") + "%");
			if (ExtraCriticalDamage > 0)
				stats.Add("ExtraCriticalDamage", (ExtraCriticalDamage * 100f).ToString("0.0") + "%");
			if (Hp > 0)
				stats.Add("Hp", Hp.ToString());
			if (StiffMax > 0)
				stats.Add("StiffMax", (StiffMax*100).ToString());
			if (AttackDelay > 0)
				stats.Add("AttackDelay", AttackDelay.ToString("0.00"));
			if (AttackSpeed > 0)
				stats.Add("AttackSpeed", AttackSpeed.ToString("0.00"));
			if (PenetrationRatio > 0)
				stats.Add("PenetrationRatio", (PenetrationRatio * 100f).ToString("0.0") + "%");
			if (PenetrationStatic != 0)
				stats.Add("PenetrationStatic", PenetrationStatic.ToString());
			
			return stats;
		}

		/// <summary>
		/// Clamps AttackDelay to at least 0.
		/// </summary>
		void	Restriction()
		{
			if (AttackDelay < 0)
				AttackDelay = 0;
		}

		/// <summary>
		/// The arithmetic operators combine field by field into a new instance, so neither operand
		/// is changed. For example, 0.5 − 0.8 in AttackDelay is clamped to 0, and multiplying
		/// Attack 100 by 1.2 gives 120.
		/// </summary>
		public static	CommonStats	operator + (CommonStats lhs, CommonStats rhs)
		{
			CommonStats	stats = new CommonStats();
			
			FieldInfo[]	infos = stats.GetType().GetFields();
			
			foreach (FieldInfo info in infos)
				info.SetValue(stats, (float)info.GetValue(lhs) + (float)info.GetValue(rhs));

			stats.Restriction();
			
			return stats;
		}

		public static	CommonStats	operator - (CommonStats lhs, CommonStats rhs)
		{
			CommonStats	stats = new CommonStats();
			
			FieldInfo[]	infos = stats.GetType().GetFields();
			
			foreach (FieldInfo info in infos)
				info.SetValue(stats, (float)info.GetValue(lhs) - (float)info.GetValue(rhs));

			stats.Restriction();
			
			return stats;
		}

		public static	CommonStats	operator * (CommonStats lhs, CommonStats rhs)
		{
			CommonStats	stats = new CommonStats();
			
			FieldInfo[]	infos = stats.GetType().GetFields();
			
			foreach (FieldInfo info in infos)
				info.SetValue(stats, (float)info.GetValue(lhs) * (float)info.GetValue(rhs));
			
			stats.Restriction();
			
			return stats;
		}
	}
}
