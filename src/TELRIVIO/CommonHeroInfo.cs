/*
 * Wraps one hero's server data with values derived from it. The constructor copies the level,
 * evolution, equipment and bricks, computes combined stats through HeroStatsCalculator, and works
 * out evolution material progress. It also fetches name, description, icon and battle traits from
 * master data, parsing the trait strings into enums with the static Get helpers. HeroDataChange
 * refreshes only the server-derived values and then notifies onDataChange subscribers. The parsers
 * log an error and fall back to a default value on unknown text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


namespace TELRIVIO {
	[Serializable]
	public class CommonHeroInfo 
	{
		/// <summary>
		/// Tier colours are written as 0–255 RGB divided by 255 into Unity's 0–1 range, with alpha
		/// left at 1; bronze (142, 103, 85) becomes about (0.557, 0.404, 0.333).
		/// </summary>
		public static readonly Color bronzeColor = new Color(142 / 255f, 103 / 255f, 85 / 255f);//ブロンズ
		public static readonly Color silverColor = new Color(207 / 255f, 206 / 255f, 200 / 255f);//シルバー
		public static readonly Color goldColor = new Color(232 / 255f, 142 / 255f, 20 / 255f);//ゴールド
		public static readonly Color platinumColor = new Color(184 / 255f, 68 / 255f, 172 / 255f);//プラチナ
        public BaseHeroInfo baseHeroInfo { get; private set; }//通信データ
        public int heroId { get; private set; }//heroID
        public int evolution { get; private set; }//進化段階
        public int level { get; private set; }//このキャラの現在レベル
        public int exp { get; private set; }//経験値
        public int promote { get; private set; }//プロモーション
        public BaseEquipInfo[] equipments { get; private set; }//装備情報
		public string[] lego_bricks { get; private set;}
        public int requiredMaterialCount { get; private set; }//このキャラ進化に必要な素材
        public int owningMaterialCount { get; private set; }//このキャラの現在所持素材
        public float materialPercent { get; private set; }//このキャラの素材進捗

        public string name { get; private set; }//キャラ名
        public string description { get; private set; }//キャラ詳細説明
        public string icon { get; private set; }//このキャラのアイコン画像をもつAssetBundle名

        public Gender gender { get; private set; }//キャラ性別
        /// <summary>
        /// The only property with a public setter, so the status can be changed without rebuilding
        /// the object.
        /// </summary>
        public CommonHeroInfo.HeroStatus heroStatus { get; set; }//仲間かどうか
		public CommonStats heroStats;//このキャラのステータスまとめ  

		/// <summary>
		/// Singleton lookups are resolved on every access rather than cached.
		/// </summary>
		private IOCharacterBaseInfo characterBaseInfo { get { return Singleton<IOCharacterBaseInfo>.GetInstance; } }
		private MaterialManager materialManager { get{ return Singleton<MaterialManager>.GetInstance; } }
		public SkillType[] skillTypes;

		public StatType heroType;
		public AttackRange attackRange;
		public BattleCharacterStat.CharacterAttackType attackType;
		public BattleCharacterStat.CharacterElement element;
		public BattleCharacterStat.CharacterScholarship scholarship;

		private static Dictionary<string,int> startUpCost;
		private static Dictionary<string,int> removeCost;
		private static Dictionary<string,int> enhanceCost;
		private static Dictionary<string,int> compositionEnhanceCost;
		private static Dictionary<string,int> sacrificeEnhanceCost;
		private static Dictionary<string,int> legoStartUpCost;

		public CommonHeroInfo(BaseHeroInfo _baseHeroInfo, CommonHeroInfo.HeroStatus _heroStatus)
		{
			heroStatus = _heroStatus;
			baseHeroInfo = _baseHeroInfo;
			heroStats = HeroStatsCalculator.CalcHeroStats(baseHeroInfo);
			heroId = baseHeroInfo.heroId;
            evolution = baseHeroInfo.evolution;
			level = baseHeroInfo.level;
			exp = baseHeroInfo.exp;
			promote = baseHeroInfo.promote;
			equipments = baseHeroInfo.equipments;
			lego_bricks = baseHeroInfo.lego_bricks;
			// Sized to the hero's skill count, but its entries are left at the default SkillType.T
			// here.
			skillTypes = new SkillType[baseHeroInfo.skill.Length];

            requiredMaterialCount    = materialManager.GetRequiredEvolMaterialCount(baseHeroInfo);
            owningMaterialCount      = materialManager.GetOwningMaterialCount(baseHeroInfo);

            // Below the evolution cap, progress is owned over required as floats, so 3 of 10 gives
            // 0.3 instead of integer 0; at or above the cap it is fixed at 1.
            if (evolution < Singleton<GeneralInfo>.GetInstance.GetCharacterEvolutionMax())
            {
                materialPercent = (float)owningMaterialCount / (float)requiredMaterialCount;
            }
            else
            {
                materialPercent = 1f;   //評価をMAXに
            }
			
			name = characterBaseInfo.GetName(heroId.ToString());
			description = characterBaseInfo.GetDesc(heroId.ToString());
			icon = characterBaseInfo.GetIcon(heroId.ToString());
			
			// Master-data strings keyed by the hero id are turned into enums by the static parsers
			// below.
			attackType = GetAttackType(characterBaseInfo.GetAttackType(heroId.ToString()));
			element = GetElement(characterBaseInfo.GetElement(heroId.ToString()));
			scholarship = GetScholarship(characterBaseInfo.GetScholarship(heroId.ToString()));
			gender = GetGender(characterBaseInfo.GetGender(heroId.ToString()));
			attackRange = GetAttackRange(characterBaseInfo.GetAttackRange(heroId.ToString()));
			heroType = GetStatType(Singleton<IOCharacterBaseInfo>.GetInstance.GetStat(heroId.ToString()));
		}

        /// <summary>
        /// Updates stats, counts and progress from new server data, but leaves name, description,
        /// icon, traits and skillTypes as the constructor set them.
        /// </summary>
        public void HeroDataChange(BaseHeroInfo _baseHeroInfo, CommonHeroInfo.HeroStatus _heroStatus)
        {
			heroStatus = _heroStatus;
			baseHeroInfo = _baseHeroInfo;
			heroStats = HeroStatsCalculator.CalcHeroStats(baseHeroInfo);
			heroId = baseHeroInfo.heroId;
			evolution = baseHeroInfo.evolution;
			level = baseHeroInfo.level;
			exp = baseHeroInfo.exp;
			promote = baseHeroInfo.promote;
			equipments = baseHeroInfo.equipments;
			lego_bricks = baseHeroInfo.lego_bricks;

			requiredMaterialCount = materialManager.GetRequiredEvolMaterialCount(baseHeroInfo);
			owningMaterialCount = materialManager.GetOwningMaterialCount(baseHeroInfo);
			
			if (evolution < Singleton<GeneralInfo>.GetInstance.GetCharacterEvolutionMax())
			{
				materialPercent = (float)owningMaterialCount / (float)requiredMaterialCount;
			}
			else
			{
				materialPercent = 1f;   //評価をMAXに
			}

			// Listeners are called only after every field is updated, and the null check allows no
			// subscribers.
			if(onDataChange != null) onDataChange(this);
		}

		public enum Gender
		{
			Male,
			Female,
		}

		public enum HeroStatus
		{
			acquired,
			unacquired,
			available,
		}
		
		public enum StatType
		{
			T,
			B,
			D,
			M,
		}

		public enum SkillType{
			T,
			D,
			H,
			B,
			F,
		}
		public enum AttackRange
		{
			Melee,
			Middle,
			Range,
		}
		public delegate void OnDataChange(CommonHeroInfo heroInfo);
		public OnDataChange onDataChange;
	
		/// <summary>
		/// MELEE and RANGE are matched by GetAttackRange, so changing these strings changes which
		/// master-data values parse.
		/// </summary>
		public const string TANKER = "Tanker";
		public const string MELEE = "Melee";
		public const string RANGE = "Range";
		public const string BUFFER = "Buffer";

		/// <summary>
		/// A null or unknown string reaches the default branch, which logs it and returns Male.
		/// </summary>
		public static Gender GetGender(string _gender){
			switch (_gender)
			{
			    case "Male":
				    return Gender.Male;
			    case "Female":
				    return Gender.Female;
			    default:
				    Debug.LogError(string.Format("{0} is not appropriate Gender" , _gender));
				    return Gender.Male;
			}
		}
		
		/// <summary>
		/// "Middle" is matched as a literal; unknown text logs and returns Melee.
		/// </summary>
		public static AttackRange GetAttackRange(string _attackRange)
        {
			switch (_attackRange)
			{
			    case MELEE:
				    return AttackRange.Melee;
			    case "Middle":
				    return AttackRange.Middle;
			    case RANGE:
				    return AttackRange.Range;
			    default:
				    Debug.LogError(string.Format("{0} is not appropriate AttackRange" , _attackRange));
				    return AttackRange.Melee;
			}
		}

		/// <summary>
		/// Unknown text logs and returns Magical.
		/// </summary>
		public static BattleCharacterStat.CharacterAttackType GetAttackType(string _AttackType)
		{
			switch (_AttackType)
			{
			    case "Physical":
				    return BattleCharacterStat.CharacterAttackType.Physical;
			    case "Magical":
				    return BattleCharacterStat.CharacterAttackType.Magical;
			    default:
				    Debug.LogError(string.Format("{0} is not appropriate AttackType" , _AttackType));
				    return BattleCharacterStat.CharacterAttackType.Magical;
			}
		}

		/// <summary>
		/// Unknown text logs and returns Void.
		/// </summary>
		public static BattleCharacterStat.CharacterElement GetElement(string _Element)
		{
			switch (_Element)
			{
    			case "Void":
    				return BattleCharacterStat.CharacterElement.Void;
    			case "Water":
    				return BattleCharacterStat.CharacterElement.Water;
    			case "Fire":
    				return BattleCharacterStat.CharacterElement.Fire;
    			case "Wind":
    				return BattleCharacterStat.CharacterElement.Wind;
    			case "Earth":
    				return BattleCharacterStat.CharacterElement.Earth;
    			case "Light":
    				return BattleCharacterStat.CharacterElement.Light;
    			case "Magic":
    				return BattleCharacterStat.CharacterElement.Magic;
    			default:
    				Debug.LogError(string.Format("{0} is not appropriate AttackType" , _Element));
    				return BattleCharacterStat.CharacterElement.Void;
			}
		}

		/// <summary>
		/// Unknown text logs and returns None.
		/// </summary>
		public static BattleCharacterStat.CharacterScholarship GetScholarship(string _Scholarship)
        {
			switch (_Scholarship)
			{
				case "None":
					return BattleCharacterStat.CharacterScholarship.None;
				case "Kingdom":
					return BattleCharacterStat.CharacterScholarship.Kingdom;
				case "AntiKingdom":
					return BattleCharacterStat.CharacterScholarship.AntiKingdom;
				case "Theologist":
					return BattleCharacterStat.CharacterScholarship.Theologist;
				case "AntiTheologist":
					return BattleCharacterStat.CharacterScholarship.AntiTheologist;
				
				default:
					Debug.LogError(string.Format("{0} is not appropriate Scholarship" , _Scholarship));
					return BattleCharacterStat.CharacterScholarship.None;
			}
		}
        
		/// <summary>
		/// Unknown text logs and returns M.
		/// </summary>
		public static StatType GetStatType(string _StatType)
		{
			switch (_StatType)
			{
				case "T":
					return StatType.T;
				case "D":
					return StatType.D;
				case "B":
					return StatType.B;
				case "M":
					return StatType.M;
				default:
					Debug.LogError(string.Format("{0} is not appropriate AttackType" , _StatType));
					return StatType.M;
			}
		}
		
	
		
	}
}
