/*
 * Shared game constants: a skill text label and enums for skill slots, the attacks that hit with
 * them, bullet positions and character stats. Each enum has a cached array of its values.
 */
namespace TELRIVIO
{
    public static class Const
    {
        #region Text
        public const string Text_Skill = "Skill";
        #endregion

        #region Key
        /// <summary>
        /// Basic attack is -1, leaving actives at 0 and 1 and passives at 2 to 4.
        /// </summary>
        public enum SkillKey
        {
            BasicAttackSkill = -1,

            ActiveSkill01 = 0,
            ActiveSkill02 = 1,

            PassiveSkill01 = 2,
            PassiveSkill02 = 3,
            PassiveSkill03 = 4,
        }
        /// <summary>
        /// Enum.GetValues sorts by the unsigned underlying value, so -1 comes last: ActiveSkill01
        /// through PassiveSkill03, then BasicAttackSkill.
        /// </summary>
        public static readonly SkillKey[] SkillKeyValues = System.Enum.GetValues(typeof(SkillKey)) as SkillKey[];
        public enum AttackedKey
        {
            BasicAttacked = -1,

            Active01Attacked = 0,
            Active02Attacked = 1,

            Passive01Attacked = 2,
            Passive02Attacked = 3,
            Passive03Attacked = 4,
        }
        /// <summary>
        /// Same ordering: BasicAttacked is the last element.
        /// </summary>
        public static readonly AttackedKey[] AttackedKeyValues = System.Enum.GetValues(typeof(AttackedKey)) as AttackedKey[];
        #endregion

        #region Skill Bullet Position
        /// <summary>
        /// Each position equals the matching SkillKey value plus one, e.g. ActiveSkill02 is 1 and
        /// ActiveSkill02BulletPosition is 2.
        /// </summary>
        public enum SkillPosition
        {
            BasicAttackSkillPositionType = 0,

            ActiveSkill01BulletPosition = 1,
            ActiveSkill02BulletPosition = 2,

            PassiveSkill01BulletPosition = 3,
            PassiveSkill02BulletPosition = 4,
            PassiveSkill03BulletPosition = 5,
        }
        /// <summary>
        /// No negative values here, so the array keeps the declared order.
        /// </summary>
        public static readonly SkillPosition[] SkillPositionValues = System.Enum.GetValues(typeof(SkillPosition)) as SkillPosition[];
        #endregion

        #region CHARACTERSTATS
        /// <summary>
        /// Implicit values run from Attack at 0 to BackStepSpeedBySkill at 9.
        /// </summary>
        public enum CharactetStats
        {
            Attack,
            Defence,
            Hp,
            AttackSpeed,
            MoveSpeed,
            CriticalRate,
            CriticalDamage,
            BackStepSpeed,
            MoveSpeedBySkill,
            BackStepSpeedBySkill,
        }
        public static readonly CharactetStats[] CharacterStatsValues = System.Enum.GetValues(typeof(CharactetStats)) as CharactetStats[];
        #endregion
    }
}
