/*
 * Caches one quest's definition and server status, and turns the player's recorded play counts
 * into a progress count and fraction. SetServerData copies the completion flag and start count
 * from server JSON, then calls UpdateData so that progress uses the new baseline. UpdateData picks
 * a source by compCond from shared singletons (player level, hero count, play records) and, for
 * most conditions, subtracts startCount. A completed main quest whose id is not in the watched
 * list in PlayerPrefs is added to the completed list there, and on the home scene a quest popup is
 * shown. The definition fields (compCond, stageIds, stageTypes, compCount) must be filled before
 * either method runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

namespace TELRIVIO
{
    /// <summary>
    /// Quest info,這邊存裝全部要用到的data，避免每次呼叫data都要去server抓
    /// </summary>
    public class QuestInfo
    {
        /// <summary>
        /// Only the id is set here, so type starts as MainQuest, compCount as 0 and the stage
        /// arrays as null until the caller fills them.
        /// </summary>
        public QuestInfo( string _id )
        {
            id = _id;
        }

        /// <summary>
        /// Type of the quest.
        /// </summary>
        public enum QuestType
        {
            MainQuest,  //Quest是一次性的
            DailyQuest  //Quest是dailyQuest
        };

        /// <summary>
        /// Type of the reward.
        /// </summary>
        public enum RewardType
        {
            carat,      //coins 目前看起來等於crystal
            gold,       //gold
            stamina,    //stamina
            material,   //stone...etc...
            accountExp, //accoutern exp
            vipPoint,   //vp point for vip lv
        };

        public QuestType type;  //0:主線任務,1:每日任務

        public string id;
        public string name;
        public string desc;
        public string completeDesc;  //領獎後出現的文字，如「艾爾上線」或是「起動美人計劃」
        public int resetTime;   //reset count 的基準時間

        /* start condition */
        public enum QuestStartCond
        {
            accountLv,  //Story Quest，account lv達成
            questId,        //Story Quest, complete last quest id need to be
            stageId,    //Story Quest, clear a stage
        }
        public QuestStartCond startCond;


        /* rewards */
        public RewardType rewardType;
        public string rewardMaterialId; //獎章reward (string)
        public int rewardAmount;


        /* complete condition */
        public enum QuestCompleteCond
        {
            accountLv,  //等級達到
            collectCharacter, //收集到X英雄
            clearStageID,   //完成指定ID的關卡
            clearStageType, //完成指定類型的關卡
            purchaseGold,   //購買X次金幣
            purchaseStamina,    //購買X次體力
            increaseSkillLv,    //技能升級X次
            evolution,  //進化次數
            promote,    //升級次數
            purchaseMarket, //商店購買
            train,  //訓練次數
            equip,  //裝備次數
            defeat_monster, //擊敗怪物
            defeat_hero,    //擊敗英雄
            mission,        //簡單任務 (提升至三星等)
            snapshot_pvp,   //查看玩家
        }
        public QuestCompleteCond compCond;
        public int characterId;

        public enum StageType
        {
            /// <summary>
            /// The explicit values 1 to 4 matter because UpdateData turns the numeric value, not
            /// the name, into the play-record key; for example, hero becomes "2".
            /// </summary>
            normal = 1,
            hero = 2,
            daily = 3,
            condition = 4,  //限時關卡
        };
        public StageType[] stageTypes;
        public int[] stageIds;


        //完成條件次數
        public int compCount;

        //完成狀態
        public bool completed;
        /// <summary>
        /// Server-supplied baseline: conditions that subtract it count only activity recorded above
        /// this value.
        /// </summary>
        public int startCount;

        /// <summary>
        /// PlayerPrefs keys whose values are JSON arrays of quest id strings.
        /// </summary>
        public static readonly string CompletedQuestIDs = "CompletedQuestList";
        public static readonly string WatchedQuestIDs = "WatchedQuestList";

        //前 InfoPanel 會需要的
        public int progressCount;   //ex: 進度0/1這時progressCount = 0
        public float progressPercent;   //目前進度百分比(0~1) 

        public void SetServerData( JsonData data )
        {
            completed = ( bool )data.GetField( "completed" );
            startCount = ( int )data.GetField( "start_count" );

            // Runs after startCount is assigned so the subtraction in UpdateData uses the fresh
            // baseline.
            UpdateData();

            if ( completed && type == QuestType.MainQuest )
            {
                // A missing key falls back to "[]", giving an empty list; the round trip to
                // List<string> is what allows the Contains check.
                JsonData watchedQuestIDs = JsonMapper.ToObject( PlayerPrefs.GetString( WatchedQuestIDs, "[]" ) );
                List<string> watchedQuestList = JsonMapper.ToObject<List<string>>( watchedQuestIDs.ToJson() );

                if ( !watchedQuestList.Contains( id ) )
                {
                    // The id is appended without checking whether the completed list already holds
                    // it, so a second call before the quest is watched stores it twice.
                    JsonData completedQuestIDs = JsonMapper.ToObject( PlayerPrefs.GetString( CompletedQuestIDs, "[]" ) );
                    completedQuestIDs.Add( id );
                    PlayerPrefs.SetString( CompletedQuestIDs, completedQuestIDs.ToJson() );

                    // On any scene other than "home", the id stays saved in the completed list but
                    // no popup is shown.
                    if ( Application.loadedLevelName != "home" ) //前往主頁時幫忙領取獎勵
                        return;
					MonoSingleton<PopupGenerator>.GetInstance.ShowQuest( this );
                }
            }
        }

        public void UpdateData()
        {
            // Accumulates clear counts across every listed stage or stage type before the baseline
            // is taken off.
            int stageCount = 0;
            switch ( compCond )
            {
                case QuestCompleteCond.accountLv:
                    progressCount = MonoSingletonWithCreate<PlayerContext>.GetInstance.Level;
                    break;
                case QuestCompleteCond.collectCharacter:
                    progressCount = Singleton<HeroManager>.GetInstance.acquiredHeroCount;
                    break;
                case QuestCompleteCond.clearStageID:
                    // Example: stageIds {101, 102} cleared 3 and 2 times with startCount 1 gives
                    // progressCount 3 + 2 - 1 = 4.
                    for ( int i = 0 ; i < stageIds.Length ; i++ )
                    {
                        stageCount += MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount( stageIds[ i ].ToString() );
                    }
                    progressCount = stageCount - startCount;
                    break;
                case QuestCompleteCond.clearStageType:
                    for ( int i = 0 ; i < stageTypes.Length ; i++ )
                    {
                        // Stage types are looked up by their numeric value as a string, so
                        // condition is queried as "4".
                        stageCount += MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageTypeClearCount( ( ( int )stageTypes[ i ] ).ToString() );
                    }
                    progressCount = stageCount - startCount;
                    break;
                case QuestCompleteCond.purchaseGold:
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.purchase_gold - startCount;
                    break;
                case QuestCompleteCond.purchaseStamina:
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.purchase_stamina - startCount;
                    break;
                case QuestCompleteCond.increaseSkillLv:
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.skill_levelup - startCount;
                    break;
                case QuestCompleteCond.evolution:
                    // Evolution, promote and equip, like accountLv and collectCharacter, use the
                    // absolute record total with no startCount subtracted.
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.evolution;
                    break;
                case QuestCompleteCond.promote:
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.promoted;
                    break;
                case QuestCompleteCond.purchaseMarket:
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.purchase_market - startCount;
                    break;
                case QuestCompleteCond.train:
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.train - startCount;
                    break;
                case QuestCompleteCond.equip:
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.equip;
                    break;
                case QuestCompleteCond.defeat_monster:
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.defeat_monster - startCount;
                    break;
                case QuestCompleteCond.defeat_hero:
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.defeat_hero - startCount;
                    break;
                case QuestCompleteCond.mission:
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.mission - startCount;
                    break;
                case QuestCompleteCond.snapshot_pvp:
                    progressCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.accountPlayRecord.snapshot_pvp - startCount;
                    break;
                // For an unlisted condition, progressCount keeps whatever value it held before
                // this call.
                default:
                    break;
            }
            // Example: progressCount 3 with compCount 5 gives 0.6. The result is not clamped, so
            // it can exceed 1 or go below 0. With compCount 0, float division yields Infinity or
            // NaN instead of throwing.
            progressPercent = ( float )progressCount / ( float )compCount;
        }
    }
}
