/*
 * Turns one record of the loaded daily-quest JSON table into a TELRIVIO.QuestInfo marked as
 * DailyQuest. The constructor loads the table, and GetQuestInfo reads the record keyed by the
 * quest id. It copies name, description and reset time, then picks one reward, one start condition
 * and one completion condition. Each is picked by testing keys in a fixed if/else order where the
 * first key present wins. Any exception while reading is caught and logged, and the method returns
 * null.
 */
using System;
using LitJson;
using UnityEngine;

/// <summary>
/// デイリークエスト基本情報派生クラス
/// </summary>
public class QuestDailyInfo : BaseJsonIO<QuestDailyInfo>
{
    /// <summary>
    /// Static initializers run before this constructor, so FILE_NAME is set when Load fills the
    /// data that GetQuestInfo reads.
    /// </summary>
    public QuestDailyInfo() { Load(FILE_NAME); }
    
    // ファイル名, キー名！
    private static readonly string FILE_NAME = "QuestDailyInfo";
    /// <summary>
    /// Key names must match the JSON exactly. The indented keys are looked up inside the
    /// RewardInfo, StartCondition or CompleteCondition object above them, not at the record's top
    /// level.
    /// </summary>
    private static readonly string KEY_NAME = "Name";
    private static readonly string KEY_DESC = "Desc";
    private static readonly string KEY_RESET_TIME = "ResetTime";
    private static readonly string KEY_REWARD_INFO = "RewardInfo";
        private static readonly string KEY_CARAT = "Carat";
        private static readonly string KEY_GOLD = "Gold";
        private static readonly string KEY_MAIN_STAMINA = "MainStamina";
        private static readonly string KEY_MATERIAL_ID = "MaterialId";
        private static readonly string KEY_ACCOUNT_EXP = "AccountExp";
        private static readonly string KEY_VIP_POINT = "VipPoint";
    private static readonly string KEY_START_CONDITION = "StartCondition";
        private static readonly string KEY_ACCOUNT_LEVEL = "AccountLevel";
        private static readonly string KEY_QUEST_ID = "QuestId";
        private static readonly string KEY_STAGE_ID = "StageId";
    private static readonly string KEY_COMPLETE_CONDITION = "CompleteCondition";
        private static readonly string KEY_COLLECT_CHARACTER = "CollectCharacter";
        private static readonly string KEY_CLEAR_STAGE_ID = "ClearStageId";
        private static readonly string KEY_CLEAR_STAGE_ID_COUNT = "ClearStageIdCount";
        private static readonly string KEY_CLEAR_STAGE_TYPE = "ClearStageType";
        private static readonly string KEY_CLEAR_STAGE_TYPE_COUNT = "ClearStageTypeCount"; 
        private static readonly string KEY_PURCHASE_GOLD_COUNT = "PurchaseGoldCount"; 
        private static readonly string KEY_PURCHASE_STAMINA_COUNT = "PurchaseStaminaCount"; 
        private static readonly string KEY_INCREASE_SKILL_LEVEL = "IncreaseSkillLevel";
        private static readonly string KEY_EVOLUTION = "Evolution";
        private static readonly string KEY_PROMOTE = "Promote";
        private static readonly string KEY_PURCHASE_MARKET = "PurchaseMarket"; 
        private static readonly string KEY_EQUIP_EQUIPMENT = "EquipEquipment"; 
        private static readonly string KEY_DEFEAT_MONSTER = "DefeatMonster"; 
        private static readonly string KEY_DEFEAT_HERO = "DefeatHero"; 
        private static readonly string KEY_MISSION = "Mission";
        private static readonly string KEY_SNAPSHOT_PVP = "SnapShot";
    
    // 使用メソッド ---------------------
    public TELRIVIO.QuestInfo GetQuestInfo(string id)
    {
        try
        {
            // The quest id is the top-level key of the table, and all later reads go through this
            // record.
            JsonData jd = data.GetField(id);
            TELRIVIO.QuestInfo result = new TELRIVIO.QuestInfo(id);
            result.type = TELRIVIO.QuestInfo.QuestType.DailyQuest;
            result.name = (string)jd.GetField(KEY_NAME);
            result.desc = (string)jd.GetField(KEY_DESC);
            // Daily records must hold an integer ResetTime, and no CompleteDesc is read. A
            // ResetTime that cannot be cast to int throws, and the catch below turns that into a
            // null result.
            result.resetTime = (int)jd.GetField(KEY_RESET_TIME);
            
            // get reward data from json.
            if(jd.GetField(KEY_REWARD_INFO).HasField(KEY_CARAT)){
                // Reward keys are tested in the order Carat, Gold, MainStamina, MaterialId,
                // AccountExp, VipPoint, and only the first found is read. A record with both Carat
                // and Gold gives a carat reward. With none present, the reward fields stay as the
                // QuestInfo constructor left them.
                result.rewardType = TELRIVIO.QuestInfo.RewardType.carat;
                result.rewardAmount = (int)jd.GetField(KEY_REWARD_INFO).GetField(KEY_CARAT);
            }else if(jd.GetField(KEY_REWARD_INFO).HasField(KEY_GOLD)){
                result.rewardType = TELRIVIO.QuestInfo.RewardType.gold;
                result.rewardAmount = (int)jd.GetField(KEY_REWARD_INFO).GetField(KEY_GOLD);
            }else if(jd.GetField(KEY_REWARD_INFO).HasField(KEY_MAIN_STAMINA)){
                result.rewardType = TELRIVIO.QuestInfo.RewardType.stamina;
                result.rewardAmount = (int)jd.GetField(KEY_REWARD_INFO).GetField(KEY_MAIN_STAMINA);
            }else if(jd.GetField(KEY_REWARD_INFO).HasField(KEY_MATERIAL_ID)){
                result.rewardType = TELRIVIO.QuestInfo.RewardType.material;
                // MaterialId is a two-element array: element 1 is the amount and element 0 is the
                // id, kept as text. Example: [105, 3] gives rewardAmount 3 and rewardMaterialId
                // "105".
                result.rewardAmount = (int)jd.GetField(KEY_REWARD_INFO).GetField(KEY_MATERIAL_ID)[1];
                result.rewardMaterialId = jd.GetField(KEY_REWARD_INFO).GetField(KEY_MATERIAL_ID)[0].ToString();
            }else if(jd.GetField(KEY_REWARD_INFO).HasField(KEY_ACCOUNT_EXP)){
                result.rewardType = TELRIVIO.QuestInfo.RewardType.accountExp;
                result.rewardAmount = (int)jd.GetField(KEY_REWARD_INFO).GetField(KEY_ACCOUNT_EXP);
            }else if(jd.GetField(KEY_REWARD_INFO).HasField(KEY_VIP_POINT)){
                result.rewardType = TELRIVIO.QuestInfo.RewardType.vipPoint;
                result.rewardAmount = (int)jd.GetField(KEY_REWARD_INFO).GetField(KEY_VIP_POINT);
            }else{
            }
            
            // get start condition data from json.
            if(jd.GetField(KEY_START_CONDITION).HasField(KEY_ACCOUNT_LEVEL)){
                // Only which start condition applies is stored; the value under the key is not
                // read. The order AccountLevel, QuestId, StageId settles records that hold several
                // keys.
                result.startCond = TELRIVIO.QuestInfo.QuestStartCond.accountLv;
            }else if(jd.GetField(KEY_START_CONDITION).HasField(KEY_QUEST_ID)){
                result.startCond = TELRIVIO.QuestInfo.QuestStartCond.questId;
            }else if(jd.GetField(KEY_START_CONDITION).HasField(KEY_STAGE_ID)){
                result.startCond = TELRIVIO.QuestInfo.QuestStartCond.stageId;
            }else{
            }
            
            // get complete condition data from json.
            if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_ACCOUNT_LEVEL)){
                // The first completion key found, in this branch order, sets compCond and
                // compCount. Reordering the branches changes results for records with more than
                // one key. In most branches the value under the key is itself the required count.
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.accountLv;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_ACCOUNT_LEVEL);
                
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_COLLECT_CHARACTER)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.collectCharacter;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_COLLECT_CHARACTER);
                
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_CLEAR_STAGE_ID)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.clearStageID;
                // The stage list and its required count live under separate keys. Example:
                // ClearStageId [201, 202, 203] with ClearStageIdCount 2 gives compCount 2 and a
                // three-element stageIds array.
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_CLEAR_STAGE_ID_COUNT);
                
                // set stage id list
                JsonData stageIdArr = jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_CLEAR_STAGE_ID);
                result.stageIds = new int[stageIdArr.Count];
                // An empty JSON list gives an empty stageIds array, not null.
                for(int i=0; i<stageIdArr.Count; i++) result.stageIds[i] = (int)stageIdArr[i];
                
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_CLEAR_STAGE_TYPE)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.clearStageType;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_CLEAR_STAGE_TYPE_COUNT);
                
                // set stage type list
                JsonData stageTypeArr = jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_CLEAR_STAGE_TYPE);
                result.stageTypes = new TELRIVIO.QuestInfo.StageType[stageTypeArr.Count];
                // Stage types are stored as integers and cast to StageType; the cast also accepts
                // values that match no enum member.
                for(int i=0; i<stageTypeArr.Count; i++) result.stageTypes[i] = (TELRIVIO.QuestInfo.StageType)(int)stageTypeArr[i];
                
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_PURCHASE_GOLD_COUNT)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.purchaseGold;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_PURCHASE_GOLD_COUNT);
                
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_PURCHASE_STAMINA_COUNT)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.purchaseStamina;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_PURCHASE_STAMINA_COUNT);
                
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_INCREASE_SKILL_LEVEL)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.increaseSkillLv;
                // The skill-level, evolution and promote branches here read only the count.
                // characterId is not set, even when CharacterID is present in the JSON.
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_INCREASE_SKILL_LEVEL);
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_EVOLUTION)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.evolution;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_EVOLUTION);
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_PROMOTE)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.promote;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_PROMOTE);
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_PURCHASE_MARKET)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.purchaseMarket;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_PURCHASE_MARKET);
                
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_EQUIP_EQUIPMENT)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.equip;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_EQUIP_EQUIPMENT);
                
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_DEFEAT_MONSTER)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.defeat_monster;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_DEFEAT_MONSTER);
                
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_DEFEAT_HERO)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.defeat_hero;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_DEFEAT_HERO);
                
            }else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_MISSION)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.mission;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_MISSION);
            }
            else if(jd.GetField(KEY_COMPLETE_CONDITION).HasField(KEY_SNAPSHOT_PVP)){
                result.compCond = TELRIVIO.QuestInfo.QuestCompleteCond.snapshot_pvp;
                result.compCount = (int)jd.GetField(KEY_COMPLETE_CONDITION).GetField(KEY_SNAPSHOT_PVP);
            }
            else{
            }
            
            return result;
        }
        catch(Exception exp)
        {
            // Every exception from the reads above ends here. The id and exception text are
            // logged, and null is returned, so callers must check the result before use.
            Debug.Log(string.Format("{0} is not appropriate QuestID", id));
            Debug.Log(exp.ToString());
            
            return null;
        }
    }
}
