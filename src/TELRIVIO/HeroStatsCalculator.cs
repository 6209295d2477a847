/*
 * Computes a hero's CommonStats from master-data tables. The stat lookups are keyed by hero id,
 * evolution grade, promotion, and the hero's stat category with level. Base, level and promotion
 * stats are summed and combined with evolution stats through CommonStats' own operators. Per-slot
 * equipment and brick stats are then added. A second overload works from raw numbers and leaves
 * out equipment and bricks.
 */
using UnityEngine;
using LitJson;

namespace TELRIVIO
{
    public class HeroStatsCalculator
    {
        public static CommonStats CalcHeroStats(BaseHeroInfo baseHeroInfo)
        {
            CommonStats basicStats = HeroBasicStats(baseHeroInfo);
			CommonStats evolutionStats = HeroEvolutionStats(baseHeroInfo);
			CommonStats levelStats = HeroLevelStats(baseHeroInfo);
			CommonStats promoteStats = HeroPromoteStats(baseHeroInfo);
			CommonStats[] equipStats = EquipStats(baseHeroInfo);
			CommonStats[] legoStats  = LegoStats(baseHeroInfo);
			// Equipment and brick stats are added after the evolution step, so evolution does not
			// act on them.
			var result = (basicStats + levelStats + promoteStats) * evolutionStats;
            for (int i = 0; i < equipStats.Length; ++i)
            {
                result += equipStats[i];
            }
			for (int i = 0; i < legoStats.Length; ++i)
			{
				result += legoStats[i];
			}
            return result;
        }

		/// <summary>
		/// Built only from hero id, level, evolution and promotion, without equipment or bricks;
		/// evolution is looked up directly from the table.
		/// </summary>
		public static CommonStats CalcHeroStats(int heroid, int heroLV, int heroEvolution, int heroPromotion)
		{
			CommonStats basicStats = HeroBasicStats(heroid);
			CommonStats evolutionStats = Singleton<CharacterEvolutionInfo>.GetInstance.Stats(heroid.ToString(), heroEvolution.ToString());
			CommonStats promoteStats = Singleton<CharacterPromtionInfo>.GetInstance.Stats(heroPromotion.ToString());
			CommonStats levelStats = Singleton<IOCharacterStatByLevel>.GetInstance.Stats(Singleton<IOCharacterBaseInfo>.GetInstance.GetStat(heroid.ToString()), heroLV.ToString());
			return (basicStats + levelStats + promoteStats) * evolutionStats;
		}
		
		//基礎ステータス求めるよ
		private static CommonStats HeroBasicStats(BaseHeroInfo baseHeroInfo)
		{
			return HeroBasicStats(baseHeroInfo.heroId);

		}

		private static CommonStats HeroBasicStats(int heroID)
		{
            return Singleton<CharacterBasicStatInfo>.GetInstance.GetStat(heroID.ToString());
		}

        //進化ステータス求めるよ
        private static CommonStats HeroEvolutionStats(BaseHeroInfo baseHeroInfo)
        {
            return HeroEvolutionStats(baseHeroInfo.heroId, baseHeroInfo.evolution);
        }

        private static CommonStats HeroEvolutionStats(int heroID, int evolution_grade)
        {
            // A negative grade gives an empty CommonStats instead of a table lookup.
            if(evolution_grade >= 0)
            {
                return Singleton<CharacterEvolutionInfo>.GetInstance.Stats(heroID.ToString(), evolution_grade.ToString());
            }
            else
            {
                return new CommonStats();
            }
        }

		//レベルステータス求めるよ
		private static CommonStats HeroLevelStats(BaseHeroInfo baseHeroInfo)
		{
			// The level table is keyed by the hero's stat category and level, so heroes in the
			// same category share one level curve.
			return Singleton<IOCharacterStatByLevel>.GetInstance.Stats(Singleton<IOCharacterBaseInfo>.GetInstance.GetStat(baseHeroInfo.heroId.ToString()), baseHeroInfo.level.ToString());
		}

		//昇華ステータス求めるよ
		private static CommonStats HeroPromoteStats(BaseHeroInfo baseHeroInfo)
		{
            return Singleton<CharacterPromtionInfo>.GetInstance.Stats(baseHeroInfo.promote.ToString());
		}

        //装備ステータス
        public static CommonStats[] EquipStats(BaseHeroInfo baseHeroInfo)
        {

            // One entry per equipment slot; empty slots get a new CommonStats, so the array has no
            // nulls and every entry can be summed.
            CommonStats[] equipStats = new CommonStats[baseHeroInfo.equipments.Length];
            for (int i = 0; i < baseHeroInfo.equipments.Length; i++)
            {
                //装備していなければ0にする
                if (baseHeroInfo.equipments[i].isEquiped)
                {
                    equipStats[i] = Singleton<EquipmentBaseInfo>.GetInstance.GetEquipStats(baseHeroInfo.equipments[i].equipId.ToString());
                }
                else equipStats[i] = new CommonStats();
            }
            return equipStats;
        }

		public static CommonStats[] LegoStats(BaseHeroInfo baseHeroInfo)
		{
			// With no brick array, an empty result lets the summing loop run zero times.
			if(baseHeroInfo.lego_bricks != null)
			{
				CommonStats[] brickStats = new CommonStats[baseHeroInfo.lego_bricks.Length];
				for (int i = 0; i < baseHeroInfo.lego_bricks.Length; i++)
				{
					brickStats[i] = Singleton<LegoBaseInfo>.GetInstance.GetBrickStat(baseHeroInfo.lego_bricks[i]);
				}
				return brickStats;
			}
			return new CommonStats[0];
		}
    }

}
