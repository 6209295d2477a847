/*
 * Keeps the player's heroes in three lists (owned, not owned, and not owned but with enough
 * material to summon) plus a table from evolution material id to hero. It also sends the summon,
 * evolution, equipment and skill requests to the server. LoadHeroData fills the lists from server
 * JSON and the character list. Each later response parses the returned hero with
 * DataToBaseHeroInfo, finds the existing CommonHeroInfo and updates it in place with
 * HeroDataChange, so UI holding that object sees the change. Request and response share state
 * through fields set before sending: the summon callback, the equipment slot and the skill cost.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System;

namespace TELRIVIO
{
    public class HeroManager : Singleton<HeroManager>
    {

        /// <summary>
        /// Chooses the comparer that SortAllHeroes applies to the owned list.
        /// </summary>
        public enum SortType
        {
            basic,
            attack,
            defence,
            hp
        };
        public SortType sortType;

        #region - Proto Key -
        /// <summary>
        /// Protocol names passed to RequestProtocol2.
        /// </summary>
        private static readonly string KEY_REQUEST_SUMMON = "summon_hero";
        private static readonly string KEY_REQUEST_EVOLUTION = "evolution_hero";
        private static readonly string KEY_REQUEST_WEAR_EQUIP = "wear_equipment";
        private static readonly string KEY_REQUEST_SKILL_LV_UP = "skill_levelup";

        /// <summary>
        /// JSON field names read by DataToBaseHeroInfo.
        /// </summary>
        private static readonly string KEY_BASE = "base";
        private static readonly string KEY_GRADE = "grade";
        private static readonly string KEY_LEVEL = "level";
        private static readonly string KEY_EXP = "exp";
        private static readonly string KEY_PROMOTE = "promote";
        private static readonly string KEY_SKILLS = "skills";
        private static readonly string KEY_EQUIPMENT = "equipments";
        private static readonly string KEY_LEGO = "equiped_legoes";
        private static readonly string KEY_POWERT = "power";

        private static readonly string KEY_EQUIP_LEVEL = "level";
        private static readonly string KEY_EQUIP_POINT = "point";
        #endregion

        #region - Singleton -
        private CharacterListInfo characterListInfo { get { return Singleton<CharacterListInfo>.GetInstance; } }
        private CharacterPromtionInfo characterPromoteInfo { get { return Singleton<CharacterPromtionInfo>.GetInstance; } }
        #endregion

        #region - List -

        /// <summary>
        /// Status changes move a hero between these lists by removing the same object from one list
        /// and adding it to another.
        /// </summary>
        public List<CommonHeroInfo> acquiredHeroes { get; private set; }
        public List<CommonHeroInfo> unacquiredHeroes { get; private set; }
        public List<CommonHeroInfo> availableHeroes { get; private set; }
        #endregion


        #region - Hero Managing System -

        /// <summary>
        /// Maps an evolution material id, as a string, to the hero that uses it. Every not-owned
        /// hero and every owned hero below maximum evolution gets an entry, and Dictionary.Add
        /// throws if two heroes share a material id.
        /// </summary>
        public Dictionary<string, CommonHeroInfo> soulStoneTable;


        /// <summary>
        /// Calling Init here means the lists and tables are empty and non-null from creation.
        /// </summary>
        public HeroManager()
        {
            Init();
        }

        private static HeroManager instance;

        /// <summary>
        /// Holds one pending summon callback: a second SummonHero before the response replaces the
        /// first, and the response and the failure handler both clear it.
        /// </summary>
        private System.Action<CommonHeroInfo> onSummonHero;

        /// <summary>
        /// Gold cost computed at request time and reported to analytics when the skill response
        /// arrives.
        /// </summary>
        private int skillLevelupCost;

        public int acquiredHeroCount { get { return acquiredHeroes.Count; } }
        public int unacquiredHeroCount { get { return unacquiredHeroes.Count; } }
        public int availableHeroCount { get { return availableHeroes.Count; } }

        public Dictionary<string, List<int>> deckConditionHeros { get; private set; }



        private MaterialManager materialManager { get { return Singleton<MaterialManager>.GetInstance; } }

        /// <summary>
        /// Replaces every collection; calling this again discards all loaded heroes.
        /// </summary>
        public void Init()
        {
            acquiredHeroes = new List<CommonHeroInfo>();
            unacquiredHeroes = new List<CommonHeroInfo>();
            availableHeroes = new List<CommonHeroInfo>();
            soulStoneTable = new Dictionary<string, CommonHeroInfo>();
            deckConditionHeros = new Dictionary<string, List<int>>();
        }
        #endregion

        #region - Sorting -

        /// <summary>
        /// Only the owned list follows sortType; the available and unacquired lists always use
        /// their own comparers.
        /// </summary>
        public void SortAllHeroes()
        {
            switch (sortType)
            {
                case SortType.basic:
                    SortBaseHeroInfo(acquiredHeroes, new AcquiredHeroCompare());
                    break;
                case SortType.attack:
                    SortBaseHeroInfo(acquiredHeroes, new AttackCmp());
                    break;
                case SortType.defence:
                    SortBaseHeroInfo(acquiredHeroes, new DefenceCmp());
                    break;
                case SortType.hp:
                    SortBaseHeroInfo(acquiredHeroes, new HpCmp());
                    break;
            }
            SortBaseHeroInfo(availableHeroes, new AvailableHeroCompare());
            SortBaseHeroInfo(unacquiredHeroes, new UnacquiredHeroCompare());
        }

        public void SortBaseHeroInfo(List<CommonHeroInfo> heroInfoList, IComparer<CommonHeroInfo> cmp)
        {
            heroInfoList.Sort(cmp);
        }

        #endregion

        #region - Hero Management -

        private CommonHeroInfo BaseHeroToCommonHero(BaseHeroInfo baseHeroInfo, CommonHeroInfo.HeroStatus heroStatus)
        {
            return new CommonHeroInfo(baseHeroInfo, heroStatus);
        }

        public bool IsAcquiredHero(int heroId)
        {
            for (int i = 0; i < acquiredHeroes.Count; i++)
            {
                if (acquiredHeroes[i].heroId == heroId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a position in the owned list, which shifts after sorting or a summon insert;
        /// returns -1 when the hero is not owned.
        /// </summary>
        public int GetHeroIndex(int heroId)
        {
            for (int i = 0; i < acquiredHeroes.Count; i++)
            {
                if (acquiredHeroes[i].heroId == heroId)
                {
                    return i;
                }
            }
            return -1;
        }

        public CommonHeroInfo GetAcquiredHeroById(int heroId)
        {
            for (int i = 0; i < acquiredHeroes.Count; i++)
            {
                if (acquiredHeroes[i].heroId == heroId)
                {
                    return acquiredHeroes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the available list before the unacquired list and returns null when neither has
        /// the id.
        /// </summary>
        public CommonHeroInfo GetUnacqruiedHeroById(int heroId)
        {
            for (int i = 0; i < availableHeroes.Count; i++)
            {
                if (availableHeroes[i].heroId == heroId)
                {
                    return availableHeroes[i];
                }
            }

            for (int i = 0; i < unacquiredHeroes.Count; i++)
            {
                if (unacquiredHeroes[i].heroId == heroId)
                {
                    return unacquiredHeroes[i];
                }
            }

            return null;
        }

        /// <summary>
        /// An index outside the owned list throws.
        /// </summary>
        public CommonHeroInfo GetAcquiredHeroByIndex(int heroIndex)
        {
            return acquiredHeroes[heroIndex];
        }

        /// <summary>
        /// Ids not in the table are ignored. The hero is rebuilt from its own base data before
        /// materialPercent is checked; at 1.0 or more an unacquired hero moves to the available
        /// list. HighLightManager is notified for any hero at the threshold, owned heroes included.
        /// </summary>
        public void OnAcquiredSoulStone(string matId)
        {
            if (soulStoneTable.ContainsKey(matId))
            {
                CommonHeroInfo heroInfo = soulStoneTable[matId];

                heroInfo.HeroDataChange(heroInfo.baseHeroInfo, heroInfo.heroStatus);

                if (heroInfo.materialPercent >= 1.0f)
                {
                    if (heroInfo.heroStatus == CommonHeroInfo.HeroStatus.unacquired)
                    {
                        heroInfo.heroStatus = CommonHeroInfo.HeroStatus.available;
                        unacquiredHeroes.Remove(heroInfo);
                        availableHeroes.Add(heroInfo);
                    }

                    Singleton<HighLightManager>.GetInstance.OnAcquiredSoulStone(heroInfo);
                }
            }

        }

        #endregion

        #region - Summon Hero -

        /// <summary>
        /// Stores the callback even when no request is sent; below full material the method only
        /// logs.
        /// </summary>
        public void SummonHero(CommonHeroInfo heroInfo, System.Action<CommonHeroInfo> _onSummonHero)
        {
            onSummonHero = _onSummonHero;

            if (heroInfo.materialPercent >= 1.0f)
            {
                RequestSummonHero(heroInfo);
            }
            else
            {
                Debug.Log("HeroManager.cs -> need more material");
            }
        }

        void RequestSummonHero(CommonHeroInfo heroInfo)
        {
            NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;

            JsonData Param = new JsonData();

            // The server identifies the hero by its base id under "cbase".
            Param["cbase"] = heroInfo.heroId;

            networkManager.RequestProtocol2(KEY_REQUEST_SUMMON, Param,
                ResponseSummonHero, OnFailedSummonHero, false, true);
        }

        void ResponseSummonHero(JsonData data)
        {
            // A status other than "succeeded" returns before any list or callback change, leaving
            // onSummonHero set until the next summon or failure.
            if (ExJsonData.GetField(data, "status").ToString() != "succeeded")
            {
                Debug.Log("Protocol Failed");
                return;
            }

            JsonData heroData = ExJsonData.GetField(data, "hero");
            BaseHeroInfo serverHeroInfo = DataToBaseHeroInfo(heroData);
            // Finds the local object among available or unacquired heroes and moves it to the
            // front of the owned list.
            CommonHeroInfo heroInfo = GetUnacqruiedHeroById(serverHeroInfo.heroId);
            availableHeroes.Remove(heroInfo);
            acquiredHeroes.Insert(0, heroInfo);
            // The old key is computed from baseHeroInfo before HeroDataChange replaces it. The new
            // key is added afterwards, and only below maximum evolution, so the table follows the
            // hero's current material.
            soulStoneTable.Remove(materialManager.GetRequiredEvolMaterialId(heroInfo.baseHeroInfo).ToString());

            heroInfo.HeroDataChange(serverHeroInfo, CommonHeroInfo.HeroStatus.acquired);

            if (heroInfo.evolution < Singleton<GeneralInfo>.GetInstance.GetCharacterEvolutionMax())
            {
                soulStoneTable.Add(materialManager.GetRequiredEvolMaterialId(heroInfo.baseHeroInfo).ToString(), heroInfo);
            }

            // When called from a list card, this is HeroListCard.SetHeroListCard, which redraws
            // that card as owned.
            if (onSummonHero != null)
            {
                onSummonHero(heroInfo);
            }
            onSummonHero = null;

            Singleton<HighLightManager>.GetInstance.OnSummonHero(heroInfo);

            var popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.summon_hero);
            popup.GetComponent<SummonHero>().SetSummonCharacter(heroInfo, null);
            popup.GetComponent<UIView>().OpenUI();
        }

        void OnFailedSummonHero(string msg)
        {
            // Clears the pending callback so a later summon cannot fire the callback from a failed
            // one.
            onSummonHero = null;
            Debug.Log(msg);
        }

        #endregion

        #region - Evolution Hero -
        public void EvolutionHero(CommonHeroInfo heroInfo)
        {
            RequestEvolutionHero(heroInfo);
        }

        void RequestEvolutionHero(CommonHeroInfo heroInfo)
        {
            NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;

            JsonData Param = new JsonData();

            Param["cbase"] = heroInfo.heroId;

            networkManager.RequestProtocol2(KEY_REQUEST_EVOLUTION, Param,
                ResponseEvolutionHero, OnFailedEvolutionHero, true, true);
        }

        void ResponseEvolutionHero(JsonData data)
        {
            JsonData heroData = ExJsonData.GetField(data, "hero");
            BaseHeroInfo serverHeroInfo = DataToBaseHeroInfo(heroData);
            // SetPreStats runs before HeroDataChange so the upgrade popup holds the stats from
            // before evolution; ShowEvolPopup later supplies the stats from after.
            CommonHeroInfo heroInfo = GetAcquiredHeroById(serverHeroInfo.heroId);

            var popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.upgrade_hero);
            popup.GetComponent<UpgradeHero>().SetPreStats(heroInfo);

            // Re-keys the material table in the same remove-update-add order as
            // ResponseSummonHero.
            soulStoneTable.Remove(materialManager.GetRequiredEvolMaterialId(heroInfo.baseHeroInfo).ToString());

            heroInfo.HeroDataChange(serverHeroInfo, CommonHeroInfo.HeroStatus.acquired);

            if (heroInfo.evolution < Singleton<GeneralInfo>.GetInstance.GetCharacterEvolutionMax())
            {
                soulStoneTable.Add(materialManager.GetRequiredEvolMaterialId(heroInfo.baseHeroInfo).ToString(), heroInfo);
            }

            Singleton<HighLightManager>.GetInstance.OnEvolutionHero(heroInfo);

            ShowEvolPopup(heroInfo);

            var heroSummonPopup = PopupContainer.GetPopupUI(UIView.OverlayViewName.summon_hero);
            heroSummonPopup.GetComponent<SummonHero>().SetSummonCharacter(heroInfo, null);
            heroSummonPopup.GetComponent<UIView>().OpenUI();

            // The cost is looked up for the new evolution value and sent to analytics.
            int evolNumber = Singleton<CharacterEvolutionInfo>.GetInstance.RequireEvolutionCost(heroInfo.heroId.ToString(), heroInfo.evolution.ToString());
            Singleton<GoogleAnalyticsLog>.GetInstance.HeroEvolution(evolNumber);
        }

        void OnFailedEvolutionHero(string msg)
        {
            Debug.Log(msg);
        }

        void ShowEvolPopup(CommonHeroInfo heroInfo)
        {
            var popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.upgrade_hero);
            UpgradeHero upgradeHero = popup.GetComponent<UpgradeHero>();
            upgradeHero.SetPostStats(heroInfo);
            upgradeHero.SetNoSkill();
            upgradeHero.SetAsEvol(heroInfo);
            upgradeHero.gameObject.GetComponent<UIView>().OpenUI();
        }
        #endregion

        #region - WearEquip -
        /// <summary>
        /// Slot index of the pending wear request, kept until the response and -1 when none is
        /// pending.
        /// </summary>
        private int equipPos = -1;
        public void WearEquipment(CommonHeroInfo heroInfo, int equipPosition)
        {
            RequestWearEquip(heroInfo, equipPosition);
        }

        void RequestWearEquip(CommonHeroInfo heroInfo, int equipPosition)
        {
            NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;

            JsonData Param = new JsonData();

            Param["cbase"] = heroInfo.heroId;
            // The item id comes from the hero's slot list built by GetAvailableEquips for its
            // current promote.
            Param["mbase"] = heroInfo.equipments[equipPosition].equipId;
            Param["slot_index"] = equipPosition;
            this.equipPos = equipPosition;

            networkManager.RequestProtocol2(KEY_REQUEST_WEAR_EQUIP, Param,
                ResponseWearEquip, OnFailedWearEquip, true, true);
        }

        void ResponseWearEquip(JsonData data)
        {
            JsonData heroData = ExJsonData.GetField(data, "hero");
            BaseHeroInfo serverHeroInfo = DataToBaseHeroInfo(heroData);

            CommonHeroInfo heroInfo = GetAcquiredHeroById(serverHeroInfo.heroId);

            heroInfo.HeroDataChange(serverHeroInfo, CommonHeroInfo.HeroStatus.acquired);

            Singleton<HighLightManager>.GetInstance.OnWearEquip(heroInfo, this.equipPos);

            // Reset after notifying so a later response does not reuse this slot.
            this.equipPos = -1;
        }

        void OnFailedWearEquip(string msg)
        {
            Debug.Log(msg);
        }

        #endregion

        #region - Skill Lv Up -
        public void LevelUpSkill(CommonHeroInfo heroInfo, int skillPos)
        {
            RequestSkillLvUp(heroInfo, skillPos);
        }

        void RequestSkillLvUp(CommonHeroInfo heroInfo, int skillPos)
        {
            NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;

            JsonData Param = new JsonData();

            Param["cbase"] = heroInfo.heroId;
            Param["skill_index"] = skillPos;

            // skillPos also selects the SkillType through an enum cast, so slot positions must
            // follow that enum's order.
            int skillId = heroInfo.baseHeroInfo.skill[skillPos];

            skillLevelupCost = Singleton<SkillLevelGoldInfo>.GetInstance.GetRequireGoldAmount(skillId, (SkillLevelGoldInfo.SkillType)skillPos);

            networkManager.RequestProtocol2(KEY_REQUEST_SKILL_LV_UP, Param,
                ResponseSkillLvUp, OnFailedSkillLvUp, true, true);
        }

        void ResponseSkillLvUp(JsonData data)
        {
            // This response checks status before touching the hero, which the evolution and
            // equipment responses do not.
            if (ExJsonData.GetField(data, "status").ToString() != "succeeded")
            {
                Debug.Log("Protocol Failed");
                return;
            }

            JsonData heroData = ExJsonData.GetField(data, "hero");
            BaseHeroInfo serverHeroInfo = DataToBaseHeroInfo(heroData);
            CommonHeroInfo heroInfo = GetAcquiredHeroById(serverHeroInfo.heroId);

            heroInfo.HeroDataChange(serverHeroInfo, CommonHeroInfo.HeroStatus.acquired);
            Singleton<GoogleAnalyticsLog>.GetInstance.SkillLevelUp(this.skillLevelupCost);
        }

        void OnFailedSkillLvUp(string msg)
        {
            Debug.Log(msg);
        }
        #endregion

        #region Info Control

        /// <summary>
        /// Reads exactly four skill ids. Equipment flags are paired by index with the six ids from
        /// GetAvailableEquips for the hero's base id and promote, so the JSON list must have at
        /// most six entries.
        /// </summary>
        public BaseHeroInfo DataToBaseHeroInfo(JsonData heroData)
        {
            JsonData skills = heroData[KEY_SKILLS];
            int[] _skills = new int[]{
            (int)skills[0],
            (int)skills[1],
            (int)skills[2],
            (int)skills[3],
        };


            JsonData equips = heroData[KEY_EQUIPMENT];
            int equipMax = equips.Count;
            BaseEquipInfo[] _equips = new BaseEquipInfo[equipMax];

            int[] availbleEquips = GetAvailableEquips(heroData[KEY_BASE].ToString(), (int)heroData[KEY_PROMOTE]);
            
            for (int i = 0; i < equipMax; i++)
            {
                JsonData equip = equips[i];
                // Each equipment entry is a boolean marking that slot as equipped.
                if ((bool)equip)
                {
                    _equips[i] = new BaseEquipInfo(availbleEquips[i], true);
                }
                else
                {
                    _equips[i] = new BaseEquipInfo(availbleEquips[i], false);
                }
            }

            JsonData lego = ExJsonData.GetField(heroData, KEY_LEGO);
            string[] _lego = new string[lego.Count];
            for (int i = 0; i < lego.Count; i++)
            {
                _lego[i] = lego[i].ToString();
            }

            // Going through the BaseHeroInfo constructor applies its level and experience clamps
            // to server values.
            BaseHeroInfo newHeroInfo = new BaseHeroInfo((int)heroData[KEY_BASE], (int)heroData[KEY_GRADE], (int)heroData[KEY_LEVEL],
                (int)heroData[KEY_EXP], (int)heroData[KEY_PROMOTE], _skills, _equips, _lego, (int)ExJsonData.GetField(heroData, KEY_POWERT));

            return newHeroInfo;
        }
        #endregion

        /// <summary>
        /// Builds the record for a hero not yet owned: level 1, no experience, promote 0, first
        /// skill at 1, every slot empty, no lego bricks and battle power 0. Evolution is one below
        /// the character's initial grade.
        /// </summary>
        public BaseHeroInfo IdToBaseHeroInfo(int heroId)
        {
            int[] _skills = new int[] { 1, 0, 0, 0 };

            int[] availableEquips = GetAvailableEquips(heroId.ToString(), 0);
            BaseEquipInfo[] _equips = new BaseEquipInfo[availableEquips.Length];
            for (int i = 0; i < availableEquips.Length; i++)
            {
                _equips[i] = new BaseEquipInfo(availableEquips[i], false);
            }

            string[] _lego = new string[0];

            int initGrade = Singleton<IOCharacterBaseInfo>.GetInstance.GetInitGrade(heroId.ToString());

            BaseHeroInfo newHeroInfo = new BaseHeroInfo(heroId, (initGrade - 1), 1, 0, 0, _skills, _equips, _lego, 0);

            return newHeroInfo;

        }

        /// <summary>
        /// Builds six ids by concatenation: "1", promote+1 as two digits, "01", the slot number, a
        /// digit for the slot letter, then "1". For promote 0, slot 1 with letter T gives 10101111,
        /// and slot 2 with letter H gives 10101231. Slot 1 maps T and D, and anything else to 3;
        /// other slots map T, D, H and B, and anything else to 5.
        /// </summary>
        public int[] GetAvailableEquips(string id, int promote)
        {
            int[] availableEquips = new int[6];

            string myId = "1";
            myId += (promote + 1).ToString("D2");
            myId += "01";

            // The character's slot letters must have at least six entries.
            string[] equipments = Singleton<IOCharacterBaseInfo>.GetInstance.GetEquipmentSlot(id);

            string cacheId = myId;

            for (int i = 0; i < availableEquips.Length; i++)
            {
                cacheId += (i + 1).ToString();
                if (i == 0)
                {
                    switch (equipments[i])
                    {
                        case "T":
                            cacheId += "1";
                            break;
                        case "D":
                            cacheId += "2";
                            break;
                        default:
                            cacheId += "3";
                            break;
                    }
                }
                else
                {
                    switch (equipments[i])
                    {
                        case "T":
                            cacheId += "1";
                            break;
                        case "D":
                            cacheId += "2";
                            break;
                        case "H":
                            cacheId += "3";
                            break;
                        case "B":
                            cacheId += "4";
                            break;
                        default:
                            cacheId += "5";
                            break;
                    }
                }
                cacheId += "1";
                availableEquips[i] = int.Parse(cacheId);
                // Resets to the shared prefix so each slot starts from the same base.
                cacheId = myId;
            }
            myId += "1";

            return availableEquips;
        }

        /// <summary>
        /// Rebuilds the base data with only level and experience changed, so the constructor clamps
        /// apply; the hero must be owned because the lookup otherwise returns null.
        /// </summary>
        public void HeroLevelExpChange(int heroId, int level, int exp)
        {
            CommonHeroInfo heroInfo = GetAcquiredHeroById(heroId);
            BaseHeroInfo newHeroInfo = new BaseHeroInfo(heroInfo.heroId, heroInfo.evolution, level, exp, heroInfo.promote, heroInfo.baseHeroInfo.skill, heroInfo.equipments, heroInfo.lego_bricks, heroInfo.baseHeroInfo.battlePower);
            heroInfo.HeroDataChange(newHeroInfo, CommonHeroInfo.HeroStatus.acquired);
        }

        public int CalcBattlePower(int heroId)
        {
            return 1000;
        }


        #region - Initial Hero Data -

        /// <summary>
        /// Expects a freshly initialized manager, because reloading repeats material ids and
        /// Dictionary.Add then throws. A null payload leaves every list empty, including not-owned
        /// heroes.
        /// </summary>
        public void LoadHeroData(JsonData herosData)
        {
            if (herosData == null)
            {
                Debug.Log("There are no heroes");
            }
            else
            {
                List<JsonData> characters = herosData.GetList();

                for (int i = 0; i < characters.Count; i++)
                {
                    JsonData heroData = characters[i];
                    BaseHeroInfo baseHeroInfo = DataToBaseHeroInfo(heroData);
                    CommonHeroInfo heroInfo = BaseHeroToCommonHero(baseHeroInfo, CommonHeroInfo.HeroStatus.acquired);
                    acquiredHeroes.Add(heroInfo);

                    // Owned heroes at maximum evolution get no table entry, so collecting their
                    // material changes nothing.
                    if (heroInfo.evolution < Singleton<GeneralInfo>.GetInstance.GetCharacterEvolutionMax())
                    {
                        soulStoneTable.Add(materialManager.GetRequiredEvolMaterialId(heroInfo.baseHeroInfo).ToString(), heroInfo);
                    }
                }

                List<int> heroIdList = characterListInfo.GetCharacterList();

                for (int i = 0; i < heroIdList.Count; i++)
                {
                    int heroId = heroIdList[i];
                    // Every listed character that is not owned becomes an unacquired entry built
                    // from the default record.
                    if (!IsAcquiredHero(heroId))
                    {
                        BaseHeroInfo tempHeroInfo = IdToBaseHeroInfo(heroId);
                        CommonHeroInfo heroInfo = BaseHeroToCommonHero(tempHeroInfo, CommonHeroInfo.HeroStatus.unacquired);
                        unacquiredHeroes.Add(heroInfo);
                        soulStoneTable.Add(materialManager.GetRequiredEvolMaterialId(heroInfo.baseHeroInfo).ToString(), heroInfo);
                    }
                }

                for (int i = 0; i < unacquiredHeroes.Count; i++)
                {
                    CommonHeroInfo heroInfo = unacquiredHeroes[i];
                    if (heroInfo.materialPercent >= 1.0f)
                    {
                        heroInfo.heroStatus = CommonHeroInfo.HeroStatus.available;
                        availableHeroes.Add(heroInfo);
                    }
                }

                // Removal runs in its own pass so the indices of the previous loop over
                // unacquiredHeroes stay valid.
                for (int i = 0; i < availableHeroes.Count; i++)
                {
                    CommonHeroInfo heroInfo = availableHeroes[i];
                    unacquiredHeroes.Remove(heroInfo);
                }
            }
        }
        #endregion



    }
}
