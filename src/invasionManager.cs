/*
 * Holds the client-side invasion state parsed from the server: invader slots sorted by slot
 * number, the remaining HP and MP of the player's heroes, and which bonus indices have been
 * received. SetInvasion rebuilds everything from an open_invasion reply and stores expire_ts last.
 * updated reports SJTimer.IsExpireTime for that timestamp, and the UI fetches again when it is
 * true. Remaining HP and MP arrive as integers on a 0 to 10000 scale and are kept as rates from 0
 * to 1. Slots found later through searches are appended with SeachInvaderSlot.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
public class InvasionManager : Singleton<InvasionManager>
{
    public bool updated
    {
        get
        {
            return SJTimer.IsExpireTime(expire_ts);
        }
    }

    private string     expire_ts;
    public List<InvasionManager.InvaderSlot> invaderList     = new List<InvasionManager.InvaderSlot>();
    private SortedDictionary<int, RemainInfo> playerHeros    = new SortedDictionary<int, RemainInfo>();
    private SortedDictionary<int, string>     bonusReward    = new SortedDictionary<int, string>();

    public InvasionManager() { }
    public void InitData()
    {
        playerHeros.Clear();
        invaderList.Clear();
        bonusReward.Clear();
    }

    public void SetInvasion(JsonData data)
    {
        this.InitData();
        // Cleared first, so a parse that throws part way through leaves no stale timestamp.
        expire_ts = string.Empty;

        data        = data["invasion"];
        JsonData   r_infos  = data["player_remain_info"];

        foreach(JsonData info in r_infos.GetList())
        {
            // Keyed by hero base id; SortedDictionary.Add throws on a duplicate id.
            playerHeros.Add((int)info["base"], new RemainInfo(info));
        }

        foreach(JsonData info in data["bonus_info"].GetList())
        {
            bonusReward.Add((int)info["index"], info["reward_ts"].ToString());
        }

        foreach(JsonData slotInfo in data["slot_info"].GetList())
        {
            invaderList.Add (new InvaderSlot(slotInfo));
        }
        
        // Sorted ascending by slot so list positions line up with the bars' Index values.
        invaderList.Sort(
            delegate(InvaderSlot lhs, InvaderSlot rhs) 
            { 
                UnityEngine.Debug.Log (lhs.slot + " " + rhs.slot);
                if (lhs.slot > rhs.slot) 
                    return 1;
                else if (lhs.slot == rhs.slot)
                    return 0;
                else return -1;
            }
        );

        expire_ts  = data["expire_ts"].ToString();
    }
    
    #region HeroRemainInfo
    public void SetRemainInfo(int heroID, float hp, float mp)
    {
        // Updates the entry in place when the hero is known and adds it otherwise; rates above 1
        // are capped at 1, and negative rates are kept.
        if(playerHeros.ContainsKey(heroID))
           playerHeros[heroID].ResetData(hp, mp);
        else
            playerHeros.Add(heroID, new RemainInfo(heroID, hp, mp));
    }

    public RemainInfo GetRemainInfo(int heroID)
    {
        if(!playerHeros.ContainsKey(heroID))
        {
            // An unknown hero is recorded with full HP and empty MP.
            playerHeros.Add(heroID, new RemainInfo(heroID, 1.0f, 0f));
        }
        // Returns a copy, so callers can edit it without touching the stored entry.
        return playerHeros[heroID].Clone();
    }

    public class RemainInfo
    {
        public RemainInfo(JsonData serverData)
        {
            baseid = (int)serverData["base"];
            // Scales server values to rates, e.g. 7500 becomes 0.75.
            hpRate = (float)serverData["remain_hp"] * 0.0001f;
            mpRate = (float)serverData["remain_mp"] * 0.0001f;
        }
        public RemainInfo(int id, float hpr, float mpr)
        {
            baseid = id;
            hpRate = hpr > 1.0f ? 1.0f : hpr;
            mpRate = mpr > 1.0f ? 1.0f : mpr;
        }

        private int baseid;

        public float      hpRate  {get; private set;}
        public float      mpRate  {get; private set;}

        public int HP_10000
        {
            // Rounds up, so any positive rate gives at least 1, e.g. 0.00001 gives 1.
            get { return Mathf.CeilToInt( hpRate * 10000); }
        }
        public int MP_10000
        {
            get { return Mathf.CeilToInt( mpRate * 10000); }
        }

        public void ResetData(float hpr, float mpr)
        {
            hpRate = hpr > 1.0f ? 1.0f : hpr;
            mpRate = mpr > 1.0f ? 1.0f : mpr;
        }

        public RemainInfo Clone()
        {
            return new RemainInfo(
                baseid,
                hpRate,
                mpRate
            );
        }

        public static float ConvertToBasispoint(float value)
        {
            // Clamps to the range 0 to 1: -5 gives 0, 12000 gives 1 and 2500 gives 0.25.
            if(value < 0) 
                return 0f;
            if(value > 10000f) 
                return 1f;
            return value * 0.0001f;
        }

        public static int ConvertToTenthousand(float rate)
        {
            // Inverse of ConvertToBasispoint, with the same clamping and rounding up, e.g. 0.33333
            // gives 3334.
            if(rate < 0) 
                return 0;
            if(rate > 1) 
                return 10000;
            return Mathf.CeilToInt( rate * 10000);
        }
    }
    #endregion // HeroRemainInfo
    
    #region BonusReward
    public void UpdatedBonusInfo(int index, string reward_ts)
    {
        // Add throws if the index is already recorded.
        bonusReward.Add (index, reward_ts);
    }

    public bool ReceivedBonus(int index)
    {
        // A stored index counts as a received bonus.
        return bonusReward.ContainsKey(index);
    }
    #endregion // BonusReward

    public InvasionManager.InvaderSlot SeachInvaderSlot(JsonData slotInfo)
    {
        InvasionManager.InvaderSlot slot = new InvasionManager.InvaderSlot (slotInfo);
        // Appended to the end, not inserted by slot number.
        invaderList.Add (slot);

        return slot;
    }

    public void ClearInvaderSlot(int index)
    {
    }

    public class InvaderSlot
    {
        public InvaderSlot(JsonData data)
        {
            slot  = (int)data["slot"];
            aLevel= (int)data["level"];
            aName = data["aname"].ToString();
            cbase = (int)data["cbase"];

            heros = new List<Hero>();
            foreach(JsonData heroData in data["heroes"].GetList())
            {
                heros.Add(new Hero(heroData));
            }
            
            JsonData rewardInfo = data["reward"];
            JsonData rewardMaterial = rewardInfo["materials"];
            // Expects at least two entries in reward.materials.
            reward01 = new RewardMaterial( (int)rewardMaterial[0]["base"], (int)rewardMaterial[0]["amount"]);
            reward02 = new RewardMaterial( (int)rewardMaterial[1]["base"], (int)rewardMaterial[1]["amount"]);
            rewardGold = (int)rewardInfo["gold"]; 

            loseCount = (int)data["lose_count"];

            // A non-null reward_ts marks the slot cleared; otherwise isClear stays false until
            // BattleWin.
            if(data["reward_ts"] != null)
            {
                isClear = true;
            }
        }

        public int     slot;
        public int     aLevel;
        public string  aName;
        public int     cbase;

        public List<Hero> heros;
        public RewardMaterial reward01;
        public RewardMaterial reward02;

        public int     rewardGold;

        public int     loseCount;

        public bool    isClear  {get; private set;}

        public void BattleWin()
        {
            isClear = true;
        }

        public void BattleLose()
        {
            ++loseCount;
        }

        public void RemainHeroInfo(int id, float hpr, float mpr)
        {
            // id must match a hero in this slot; Find returns null otherwise and the next line
            // throws.
            Hero hero = heros.Find(h => h.baseHeroInfo.heroId == id);
            hero.UpdateRemainInfo(hpr, mpr);
        }

        public class Hero
        {
            public Hero(JsonData data)
            {
                baseHeroInfo = Singleton<TELRIVIO.HeroManager>.GetInstance.DataToBaseHeroInfo(data);
                // Reads remain_hp and remain_mp from the same hero object as the base info.
                remaininfo       = new RemainInfo(data);
            }
            public TELRIVIO.BaseHeroInfo baseHeroInfo {get; private set;}

            public RemainInfo      remaininfo {get; private set;}
            public void UpdateRemainInfo(float hpr, float mpr)
            {
                remaininfo.ResetData(hpr, mpr);
            }
        }

        public struct RewardMaterial
        {
            public RewardMaterial(int id, int count)
            {
                baseID = id;
                rewardCount = count;
            }
            
            public int baseID;
            public int rewardCount;
        }
    }
}
