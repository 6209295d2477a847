/*
 * Keeps purchase records for the treasure, guild and arena shops, keyed by goods ID, and answers
 * lookups from the shop UI. InitPurchaseRecords rebuilds all three dictionaries from user data,
 * Purchase merges later server results into them, and GetPurcahseRecord picks the dictionary by
 * market type. Callers receive the stored record object itself, so SetRecord updates are seen by
 * every holder. CheckTresureHighLight decides whether a treasure item is available now; if it is
 * not, it schedules a coroutine that asks HighLightManager to recheck once the cooldown or expiry
 * has passed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;
using System;

public class MarketManager : MonoSingletonWithCreate<MarketManager> 
{
    /// <summary>
    /// At most one pending highlight coroutine per item name. It is stopped and replaced on each
    /// CheckTresureHighLight call for that item.
    /// </summary>
    Dictionary<string, Coroutine> itemToTimer = new Dictionary<string, Coroutine>();
    //구입기록 저장 딕셔너리
    private Dictionary<string, PurchaseRecord> treasureRecords = new Dictionary<string, PurchaseRecord>();
    private Dictionary<string, PurchaseRecord> guildRecords = new Dictionary<string, PurchaseRecord>();
    private Dictionary<string, PurchaseRecord> arenaRecords = new Dictionary<string, PurchaseRecord>();

    /// <summary>
    /// count is the number of purchases used, expire_ts is milliseconds since the Unix epoch, and
    /// last_updated is a string read by SJTimer.ParseDateTime.
    /// </summary>
    public class PurchaseRecord
    {
        public PurchaseRecord(JsonData data)
        {
            SetRecord(data);
        }

        /// <summary>
        /// Overwrites all three fields. Purchase uses it to update existing records in place, so
        /// references held by the UI stay current.
        /// </summary>
        public void SetRecord(JsonData data)
        {
            count = (int)data["count"];
            expire_ts = (long)data["expire_ts"];
            last_updated = data["last_updated"].ToString();
        }

        public int count;
        public long expire_ts;
        public string last_updated;
    }

    private void Awake()
    {
        InitializeSingleton();
    }

    //Life Cycle

    ///유저 정보를 받은 후
    public void InitPurchaseRecords(JsonData data)
    {
        // Clearing first makes a reload replace the old records; Dictionary.Add would throw on a
        // key that is already present.
        treasureRecords.Clear();
        guildRecords.Clear();
        arenaRecords.Clear();

        JsonData recordList = null;
        recordList = data["treasure"];

        // A section that reads as null leaves that shop with no records.
        if( recordList != null )
        {
            foreach( string key in recordList.Keys )
            {
                treasureRecords.Add( key, new PurchaseRecord(recordList[key]));
            }
        }

        recordList = data["arena"];

        if( recordList != null )
        {
            foreach( string key in recordList.Keys )
            {
                arenaRecords.Add( key, new PurchaseRecord(recordList[key]));
            }
        }

        recordList = data["guild"];

        if(recordList != null)
        {
            foreach(string key in recordList.Keys)
            {
                guildRecords.Add(key, new PurchaseRecord(recordList[key]));
            }
        }

        // Recomputes treasure highlights after the records load.
        Singleton<TELRIVIO.HighLightManager>.GetInstance.CheckTresureShop();
    }

    /// <summary>
    /// Any market type other than treasure or guild reads the arena records. Returns null for goods
    /// never bought.
    /// </summary>
    public PurchaseRecord GetPurcahseRecord(MarketInfo.MarketType marketType, string key)
    {
        PurchaseRecord record = null;

        if (marketType == MarketInfo.MarketType.treasure)
            treasureRecords.TryGetValue(key, out record);
        else if(marketType == MarketInfo.MarketType.guild)
            guildRecords.TryGetValue(key, out record);
        else
            arenaRecords.TryGetValue(key, out record);

        return record;
    }

    public void ResetPurcahseRecord(MarketInfo.MarketType marketType, string key)
    {
        PurchaseRecord record = this.GetPurcahseRecord(marketType, key);

    }

    //요청 성공시 호출해줘어야 함
    public void Purchase(JsonData data)
    {
        // Existing keys are updated in place and new keys are added. Sections that read as null
        // are skipped.
        JsonData recordList = null;
        recordList = data["treasure"];

        if (recordList != null)
        {
            foreach(string key in recordList.Keys)
            {
                if (treasureRecords.ContainsKey(key))
                {
                    treasureRecords[key].SetRecord(recordList[key]);
                }
                else
                {

                    treasureRecords.Add(key, new PurchaseRecord(recordList[key]));
                }
            }

            // Only treasure changes trigger a highlight recheck.
            Singleton<TELRIVIO.HighLightManager>.GetInstance.CheckTresureShop();
        }

        recordList = data["arena"];

        if (recordList != null)
        {
            foreach (string key in recordList.Keys)
            {
                if (arenaRecords.ContainsKey(key))
                {
                    arenaRecords[key].SetRecord(recordList[key]);
                }
                else
                {

                    arenaRecords.Add(key, new PurchaseRecord(recordList[key]));
                }
            }
        }

        recordList = data["guild"];
        if (recordList != null)
        {
            foreach (string key in recordList.Keys)
            {
                if (guildRecords.ContainsKey(key))
                {
                    guildRecords[key].SetRecord(recordList[key]);
                }
                else
                {
                    guildRecords.Add(key, new PurchaseRecord(recordList[key]));
                }
            }
        }
    }
    
    /// <summary>
    /// Returns true when the item can be taken now. A missing record means it was never bought, so
    /// the result is true. While purchases remain, availability comes at last_updated plus
    /// buyCoolTime minutes (for example 12:00 + 60 = 13:00). Once all purchases are used, it comes
    /// at the server's expire_ts. If that time is still ahead, the method schedules a recheck and
    /// returns false.
    /// </summary>
    public bool CheckTresureHighLight(string itemName)
    {
        PurchaseRecord record = GetPurcahseRecord(MarketInfo.MarketType.treasure, itemName);
        MarketInfo.MartketItem marketItem = Singleton<TELRIVIO.MarketInfo>.GetInstance.GetMarketGoods(MarketInfo.MarketType.treasure, itemName);

        if (record == null)
            return true;

        if (record.count < marketItem.buyCount)
        {
            // Stops the earlier timer for this item, so repeated checks never leave two timers
            // running.
            if (itemToTimer.ContainsKey(itemName))
            {
                base.StopCoroutine(itemToTimer[itemName]);
                itemToTimer.Remove(itemName);
            }

            DateTime coolTime = SJTimer.ParseDateTime(record.last_updated).AddMinutes(marketItem.buyCoolTime);

            if (coolTime <= MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime)
                return true;

            // Keeps the coroutine handle so a later call can stop it.
            itemToTimer.Add(itemName, StartCoroutine(HighLightTimer(coolTime - MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime)));
            return false;
        }
        else
        {
            if (itemToTimer.ContainsKey(itemName))
            {
                base.StopCoroutine(itemToTimer[itemName]);
                itemToTimer.Remove(itemName);
            }

            DateTime expireDateTime = PlayRecords.UnixEpoch.AddMilliseconds(record.expire_ts);
            if (expireDateTime <= MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime)
                return true;

            itemToTimer.Add(itemName, StartCoroutine(HighLightTimer(expireDateTime - MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime)));

            return false;
        }
    }

    private IEnumerator HighLightTimer(TimeSpan remain)
    {
        // Waits the whole remaining span in one step, then asks HighLightManager to re-evaluate
        // the treasure shop.
        yield return new WaitForSeconds((float)remain.TotalSeconds);
        Singleton<TELRIVIO.HighLightManager>.GetInstance.CheckTresureShop();
    }
}
