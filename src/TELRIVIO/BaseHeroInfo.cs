/*
 * Holds a hero's stats as read-only properties, normalizing level and experience during
 * construction. Three comparers order heroes by one combat stat, highest first, and fall back to
 * AcquiredHeroCompare on ties, so HeroManager's sort options share one tiebreak.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TELRIVIO
{
    /// <summary>
    /// Hero base info
    /// </summary>
    public class BaseHeroInfo
    {
        public int heroId { get; private set; }                 // base character id
        public int evolution { get; private set; }                // character grade

        public int level { get; private set; }                   // hero level
        public int exp { get; private set; }                     // hero exp
        public int promote { get; private set; }                 // hero promote
        public int[] skill { get; private set; }
        public BaseEquipInfo[] equipments { get; private set; }
        public string[] lego_bricks { get; private set; }        // ids of equipped legoes
        /// <summary>
        /// The only publicly writable value; the others change only by building a new instance.
        /// </summary>
        public int battlePower;

        public BaseHeroInfo(int _heroId, int _evolution, int _level, int _exp, int _promote,
                                    int[] _skill, BaseEquipInfo[] _equipments, string[] _lego_bricks, int _battlePower)
        {
            heroId = _heroId;
            evolution = _evolution;

            // Level is clamped to at least 1 (0 or -3 both become 1) before it is used to look up
            // the experience cap.
            if (_level < 1)
            {
                level = 1;
            }
            else
            {
                level = _level;
            }

            // Experience is capped at the table value for the clamped level: with a cap of 300, an
            // input of 500 is stored as 300.
            int maxExp = Singleton<ExperienceInfo>.GetInstance.GetHeroExp(level.ToString());
            if (maxExp < _exp)
            {
                exp = maxExp;
            }
            else
            {
                exp = _exp;
            }

            promote = _promote;

            skill = _skill;

            // Arrays are reference types, so the caller and this instance share the same
            // equipment, skill and lego arrays.
            equipments = _equipments;

            lego_bricks = _lego_bricks;

            battlePower = _battlePower;
        }

        public int GetEquipCount()
        {
            // Counts slots whose isEquiped flag is set; six slots with two equipped return 2.
            int equipCount = 0;
            for (int i = 0; i < equipments.Length; i++)
            {
                if (equipments[i].isEquiped)
                {
                    equipCount++;
                }
            }
            return equipCount;
        }
    }

    #region - Comparer -

    /// <summary>
    /// attack 기준 비교
    /// </summary>
    public class AttackCmp : IComparer<CommonHeroInfo>
    {
        /// <summary>
        /// Returns a negative value when lhs has the higher attack, so List.Sort puts stronger
        /// heroes first (120 against 90 returns -1); equal attack defers to AcquiredHeroCompare.
        /// </summary>
        public int Compare(CommonHeroInfo lhs, CommonHeroInfo rhs)
        {
            if (lhs.heroStats.Attack > rhs.heroStats.Attack)
            {
                return -1;
            }
            else if (lhs.heroStats.Attack == rhs.heroStats.Attack)
            {
                AcquiredHeroCompare acquiredCmp = new AcquiredHeroCompare();
                return acquiredCmp.Compare(lhs, rhs);
            }
            else
            {
                return 1;
            }
        }
    }

    /// <summary>
    /// defence 기준 비교
    /// </summary>
    public class DefenceCmp : IComparer<CommonHeroInfo>
    {
        /// <summary>
        /// Same ordering as AttackCmp, using defence.
        /// </summary>
        public int Compare(CommonHeroInfo lhs, CommonHeroInfo rhs)
        {
            if (lhs.heroStats.Defence > rhs.heroStats.Defence)
            {
                return -1;
            }
            else if (lhs.heroStats.Defence == rhs.heroStats.Defence)
            {
                AcquiredHeroCompare acquiredCmp = new AcquiredHeroCompare();
                return acquiredCmp.Compare(lhs, rhs);
            }
            else
            {
                return 1;
            }
        }
    }

    /// <summary>
    /// HP 기준 비교
    /// </summary>
    public class HpCmp : IComparer<CommonHeroInfo>
    {
        /// <summary>
        /// Same ordering as AttackCmp, using HP.
        /// </summary>
        public int Compare(CommonHeroInfo lhs, CommonHeroInfo rhs)
        {
            if (lhs.heroStats.Hp > rhs.heroStats.Hp)
            {
                return -1;
            }
            else if (lhs.heroStats.Hp == rhs.heroStats.Hp)
            {
                AcquiredHeroCompare acquiredCmp = new AcquiredHeroCompare();
                return acquiredCmp.Compare(lhs, rhs);
            }
            else
            {
                return 1;
            }
        }
    }
    #endregion
}
