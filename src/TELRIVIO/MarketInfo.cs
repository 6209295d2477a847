/*
 * Loads three market catalogues, treasure, arena and guild, from their own JSON files and turns
 * entries into MartketItem values. GetMarketGoods builds one item for a key, GetMarketGoods_IDS
 * lists a market's keys, and GetItems builds a map of every item in a given catalogue. Display
 * text is resolved through Locale while each item is built, so items reflect the language current
 * at the time of the call.
 */
using UnityEngine;

using System.Collections.Generic;
using LitJson;

// ReSharper disable once CheckNamespace
namespace TELRIVIO
{
    public class MarketInfo : BaseJsonIO<MarketInfo>
    {
        #region Contruct
        /// <summary>
        /// GetMarketGoods and GetMarketGoods_IDS pick the guild catalogue for any value other than
        /// treasure or arena.
        /// </summary>
        public enum MarketType
        {
            treasure,
            arena,
            guild,
        }

        public enum MarketSellingType
        {
            normalItem = 0,
            freeItem = 1,
            limiteItem = 2
        }

        /// <summary>
        /// One market entry with its localized text, icon, price and purchase limits.
        /// </summary>
        public struct MartketItem
        {
            public string title;
            public string desc;
            public string detail_desc;
            public string iconType;
            public string iconValue;
            public string price_icon_type;
            public int price_amount;
            public MarketSellingType sellType;
            public int buyCount;
            public int buyCoolTime;
            public string resetTime;

            public MartketItem(JsonData data)
            {
                title = Singleton<Locale>.GetInstance.GetValue(data[KEY_NAME].ToString());
                desc = Singleton<Locale>.GetInstance.GetValue(data[KEY_DESC].ToString());
                detail_desc = Singleton<Locale>.GetInstance.GetValue(data[KEY_DESC_DETAIL].ToString());
                // Icon type and value are stored upper-cased; the price type keeps its case.
                iconType = data[KEY_IMAGE_TYPE].ToString().ToUpper();
                iconValue = data[KEY_IMAGE_VALUE].ToString().ToUpper();
                price_icon_type = data[KEY_PRICE_TYPE].ToString();
                price_amount = (int)data[KEY_PRICE_AMOUNT];
                // A struct constructor must assign every field, so the counters and reset time get
                // defaults before the branches below set only the ones that apply.
                buyCount = 0;
                buyCoolTime = 0;
                resetTime = string.Empty;

                // FreeBuyInfo is checked first, so an entry with both blocks is treated as free;
                // otherwise BuyLimitInfo makes it limited. buyCount then holds the free count or
                // the limit count accordingly.
                if (data[KEY_FREE_BUYINFO] != null)
                {
                    sellType = MarketSellingType.freeItem;
                    buyCount = (int)data[KEY_FREE_BUYINFO][KEY_FREE_BUYINFO_COUNT];
                    buyCoolTime = (int)data[KEY_FREE_BUYINFO][KEY_FREE_BUYINFO_COOLTIME];
                }
                else if (data[KEY_LIMIT_BUYINFO] != null)
                {
                    sellType = MarketSellingType.limiteItem;
                    buyCount = (int)data[KEY_LIMIT_BUYINFO][KEY_LIMIT_BUYINFO_COUNT];
                    // Only the first element of the reset time array is kept.
                    resetTime = data[KEY_LIMIT_BUYINFO][KEY_LIMIT_BUYINFO_RESETTIME][0].ToString();
                }
                else
                {
                    sellType = MarketSellingType.normalItem;
                }
            }
        }

        public MarketInfo()
        {
            // Field initializers run before the constructor body, so the file name fields are
            // already set here. The constructor does not call Load, and all reads go through these
            // three fields.
            guildMarket = BaseJsonIO.LoadFileToJson(GuildMarket);
            arenaMarket = BaseJsonIO.LoadFileToJson(ArenaMarket);
            treasureMarket = BaseJsonIO.LoadFileToJson(TreasureMarket);
        }
        #endregion
        #region Local Variables

        private JsonData guildMarket;
        private JsonData arenaMarket;
        private JsonData treasureMarket;

        private readonly string TreasureMarket = "TreasureMarketInfo";
        private readonly string GuildMarket = "GuildMarketInfo";
        private readonly string ArenaMarket = "ArenaMarketInfo";

        private static readonly string KEY_NAME = "Name";
        private static readonly string KEY_DESC = "Desc";
        private static readonly string KEY_DESC_DETAIL = "DetailDesc";
        private static readonly string KEY_IMAGE_TYPE = "ImageType";
        private static readonly string KEY_IMAGE_VALUE = "ImageValue";
        private static readonly string KEY_PRICE_TYPE = "PriceType";
        private static readonly string KEY_PRICE_AMOUNT = "PriceAmount";
        private static readonly string KEY_FREE_BUYINFO = "FreeBuyInfo";
        private static readonly string KEY_FREE_BUYINFO_COOLTIME = "FreeCountCooltime";
        private static readonly string KEY_FREE_BUYINFO_COUNT = "FreeCount";
        private static readonly string KEY_LIMIT_BUYINFO = "BuyLimitInfo";
        private static readonly string KEY_LIMIT_BUYINFO_COUNT = "BuyLimitCount";
        private static readonly string KEY_LIMIT_BUYINFO_RESETTIME = "BuyLimitCountResetTime";
        #endregion

        #region Public Method
        public MartketItem GetMarketGoods(MarketType marketType, string key)
        {
            if (marketType == MarketType.treasure)
            {
                return new MartketItem(treasureMarket[key]);
            }
            else if (marketType == MarketType.arena)
            {
                return new MartketItem(arenaMarket[key]);
            }
            else
            {
                return new MartketItem(guildMarket[key]);
            }
        }

        public string[] GetMarketGoods_IDS(MarketType marketType)
        {
            JsonData data = null;
            if (marketType == MarketType.treasure)
            {
                data = treasureMarket;
            }
            else if (marketType == MarketType.arena)
            {
                data = arenaMarket;
            }
            else
            {
                data = guildMarket;
            }

            // Copies the catalogue's top-level keys into a new array in the order the JsonData
            // returns them.
            string[] ret = new string[data.Keys.Count];
            data.Keys.CopyTo(ret, 0);

            return ret;
        }

        private Dictionary<string, MartketItem> GetItems(JsonData data)
        {
            Dictionary<string, MartketItem> ret = new Dictionary<string, MartketItem>();
            foreach (string key in data.Keys)
            {
                // Every entry is built eagerly, so each one needs all the fields the MartketItem
                // constructor reads.
                ret.Add(key, new MartketItem(data[key]));
            }

            return ret;
        }

        #endregion
    }
}
