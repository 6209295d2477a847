 /*
  * Reads promotion data from CharacterPromoteInfo, keyed by promotion grade. It returns the gold
  * cost of a grade and a CommonStats built from that grade's entry.
  */
 using LitJson;

namespace TELRIVIO {
    public class CharacterPromtionInfo : BaseJsonIO<CharacterPromtionInfo>
    {
        readonly string FILE_NAME = "CharacterPromoteInfo";
        readonly string KEY_REQUIRE_COST = "RequiredPromoteGoldCost";
        readonly string KEY_REQUIRE_EQUIPMENTS = "RequiredPromoteEquipmentList";

        /// <summary>
        /// These stat key strings come from the Const.CharactetStats enum names, so renaming an
        /// enum member changes the key text.
        /// </summary>
        readonly string KEY_ATTACK = Const.CharactetStats.Attack.ToString();
        readonly string KEY_DEFENSE = Const.CharactetStats.Defence.ToString();
        readonly string KEY_HP = Const.CharactetStats.Hp.ToString();
        readonly string KEY_ATTACKSPEED = Const.CharactetStats.AttackSpeed.ToString();
        readonly string KEY_MOVESPEED = Const.CharactetStats.MoveSpeed.ToString();
        readonly string KEY_CRITICAL_RATE = Const.CharactetStats.CriticalRate.ToString();
        readonly string KEY_CIRTICAL_DAMAGE = Const.CharactetStats.CriticalDamage.ToString();
        readonly string KEY_BACKSTEP_SPEED = Const.CharactetStats.BackStepSpeed.ToString();
        readonly string KEY_MOVESPEED_BY_SKILL = Const.CharactetStats.MoveSpeedBySkill.ToString();
        readonly string KEY_BACKSTEP_SPEED_BY_SKILL = Const.CharactetStats.BackStepSpeedBySkill.ToString();

        public CharacterPromtionInfo()
        {
            Load(FILE_NAME);
        }
        

        /// <summary>
        /// Reads the grade entry's RequiredPromoteGoldCost as an int. There is no fallback for a
        /// missing grade.
        /// </summary>
        public int PromoteCost(string promotion_grade)
        {
            JsonData jdata = data.GetField(promotion_grade);
            return (int)jdata.GetField(KEY_REQUIRE_COST);
        }

      
        public CommonStats Stats(string promotion_grade)
        {
            // Passes the whole grade entry with 0f, as the basic stat lookup does.
            return new CommonStats(data.GetField(promotion_grade), 0f);
        }
    }
}
