/*
 * Holds a hero's battle setup as plain properties and turns it into a CommonHeroInfo marked as
 * acquired. The string Id is parsed to an int for every lookup. Equipment ids come either from one
 * fixed fallback id or from HeroManager by promote step. The four skill levels are packed into a
 * single array, ultimate first.
 */
using UnityEngine;
using TELRIVIO;

public class BattleCharacterSelection
{
    public string Id { get; set; }
    //캐릭터 레벨
    public int CharacterLevel { get; set; }
    //진화 단계
    public int evolution { get; set; }
    //승급 단계
    public int promote { get; set; }
    //6개의 장비중 착용이 어떤곳인지, 크기 : 6
    public bool[] equips { get; set; }
    //사용중인 브릭스의 ID들.
    public string[] lego_bricks { get; set; }
    public int UltimateSkillLevel { get; set; }
    public int AutoSkill1Level { get; set; }
    public int AutoSkill2Level { get; set; }
    public int AutoSkill3Level { get; set; }

    public int GetId()
    {
        int result;
        // Returns 0 when Id is null or is not an integer. For example, "abc" gives 0, while "1203"
        // gives 1203.
        if (int.TryParse(this.Id, out result))
        {
            return result;
        }
        return 0;
    }

    public CommonHeroInfo MakeCommonHeroInfo()
    {
        var equipsInfo = new BaseEquipInfo[this.equips.Length];

        // With no equipment slot data for this hero, every slot gets the same fixed equip id. The
        // worn flags still come from equips by index.
        if (Singleton<IOCharacterBaseInfo>.GetInstance.GetEquipmentSlot(GetId().ToString()) == null)
        {
            for (var i = 0; i < equipsInfo.Length; ++i)
            {
                equipsInfo[i] = new BaseEquipInfo(10101000, this.equips[i]);
            }
        }
        else
        {
            var availableEquipIds = Singleton<HeroManager>.GetInstance.GetAvailableEquips(GetId().ToString(), this.promote);
            for (var i = 0; i < equipsInfo.Length; ++i)
            {
                // Available ids are read by slot index, so that collection needs at least as many
                // entries as equips.
                equipsInfo[i] = new BaseEquipInfo(availableEquipIds[i], this.equips[i]);
            }
        }

        var baseInfo = new BaseHeroInfo(this.GetId(), this.evolution, this.CharacterLevel, 0, this.promote,
            new int[] { this.UltimateSkillLevel, this.AutoSkill1Level, this.AutoSkill2Level, this.AutoSkill3Level },
            equipsInfo, this.lego_bricks, 0);

        return new CommonHeroInfo(baseInfo, CommonHeroInfo.HeroStatus.acquired);
    }
}
