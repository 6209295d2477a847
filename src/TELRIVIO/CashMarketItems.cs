/*
 * Holds the cash shop catalogue and the player's subscription records, parsed from server JSON,
 * and answers lookups by id. SetMarketItemsData and SetSuscriptionInfos rebuild their lists from
 * scratch. The Update methods instead change purchase count, last update and end time on the
 * existing objects in place. MarketItem also decides whether an item is within its sale window or
 * has reached its purchase cap, and it records a purchase locally.
 */
using System.Collections.Generic;

namespace TELRIVIO
{
    public class CashMarketItems : Singleton<CashMarketItems>
    {
        /// <summary>
        /// This is the time of the last full catalogue rebuild, taken from the shared timer.
        /// </summary>
        public System.DateTime DataSettingTime;
        List<MarketItem> marketItems = new List<MarketItem>();
        List<SubScriptionInfo> subscriptionInfos = new List<SubScriptionInfo>();

        /// <summary>
        /// Lists the ids of recommended items in display order, which the shop screen reads to pick
        /// and order its recommended tab.
        /// </summary>
        public List<int> recommended = new List<int>();

        public void SetMarketItemsData(LitJson.JsonData items)
        {
            // Clearing first means each call replaces the catalogue rather than adding to it.
            marketItems.Clear();
            foreach(var item in items.GetList())
            {
                marketItems.Add(new MarketItem(item));
            }
            DataSettingTime = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
        }

        public void UpdateMarketItemData(LitJson.JsonData data)
        {
            // The id must match a loaded item, because FindMarketItem returns null for an unknown
            // id.
            var indexData = FindMarketItem((int)LitJson.ExJsonData.GetField(data, "id"));
            indexData.purchase_count = (int)data["purchase_count"];
            // A missing last_updated becomes the zero DateTime, the same default the constructor
            // uses.
            indexData.last_updated = data["last_updated"] != null ? SJTimer.ParseDateTime(data["last_updated"].ToString()) : new System.DateTime(0);
        }

        public void UpdateSubscriptionData(LitJson.JsonData data)
        {
            var indexData = GetSubscriptionInfo((int)LitJson.ExJsonData.GetField(data, "id"));
            // A null etime resets to zero ticks, which the subscription card treats as having no
            // active subscription.
            indexData.etime = data["etime"] !=null ? SJTimer.ParseDateTime(data["etime"].ToString()) : new System.DateTime(0);
        }

        public List<MarketItem> GetMarketItems()
        {
            return marketItems;
        }

        /// <summary>
        /// A linear search returns the first item with this id, or null.
        /// </summary>
        public MarketItem FindMarketItem(int marketID)
        {
            for (int i = 0; i < marketItems.Count; i++)
            {
                if (marketItems[i].id == marketID)
                {
                    return marketItems[i];
                }
            }
            return null;
        }

        public void SetSuscriptionInfos(LitJson.JsonData items)
        {
            subscriptionInfos.Clear();
            foreach (var item in items.GetList())
            {
                subscriptionInfos.Add(new SubScriptionInfo(item));
            }
        }

        public List<SubScriptionInfo> GetSubscriptionInfos()
        {
            return subscriptionInfos;
        }

        public SubScriptionInfo GetSubscriptionInfo(int id)
        {
            for (int i = 0; i < subscriptionInfos.Count; i++)
            {
                if(subscriptionInfos[i].id == id)
                {
                    return subscriptionInfos[i];
                }
            }
            return null;
        }

        public class MarketItem
        {
            /// <summary>
            /// Values map from the integer tab_index in the JSON by position: 0 is carat, 1 is
            /// premium, 2 is package and 3 is recomended.
            /// </summary>
            public enum GoodsType
            {
                carat,
                premium,
                package,
                recomended
            }

            public readonly int id;
            public readonly string product_id;
            public readonly string name;
            public readonly string description;
            public readonly string iamge_type;
            public readonly string image_value;
            public readonly int vip_point;
            public readonly int price;
            public readonly int discount_price;
            public readonly int purchase_limit;
            public readonly System.DateTime start_ts;
            public readonly System.DateTime end_ts;
            public readonly int cooltime;
            public readonly int subscription_id;
            public readonly int required_vip_level;
            public readonly string sub_title;
            public readonly GoodsType tab_index;
            public readonly bool initial_bonus;

            /// <summary>
            /// These two are settable so that purchases and server updates can change them after
            /// construction.
            /// </summary>
            public int purchase_count{set;get;}
            public System.DateTime last_updated{set;get;}


            public MarketItem(LitJson.JsonData data)
            {
                purchase_count = (int)data["purchase_count"];
                last_updated = data["last_updated"] != null ? SJTimer.ParseDateTime(data["last_updated"].ToString()) : new System.DateTime(0);
                id = (int)data["id"];
                product_id = data["product_id"].ToString();
                name = data["name"].ToString();
                // Optional text fields become null when they are absent. Description is also
                // trimmed, so text made only of whitespace becomes empty and the card hides it.
                description = data["description"] != null ? data["description"].ToString().Trim() : null;
                image_value = data["image_value"] != null ? data["image_value"].ToString() : null;
                vip_point = (int)data["vip_point"];
                price = (int)data["price"];
                discount_price = (int)data["discount_price"];
                purchase_limit = (int)data["purchase_limit"];
                // Missing start or end times become zero ticks.
                start_ts = data["start_ts"] != null ? SJTimer.ParseDateTime(data["start_ts"].ToString()) : new System.DateTime(0);
                end_ts = data["end_ts"] != null ? SJTimer.ParseDateTime(data["end_ts"].ToString()) : new System.DateTime(0);
                cooltime = (int)data["cooltime"];
                required_vip_level = (int)data["required_vip_level"];
                sub_title = data["sub_title"] != null ? data["sub_title"].ToString() : null;
                tab_index = (GoodsType)((int)data["tab_index"]);
                // subscription_id is read only when the field exists; otherwise it is -1.
                subscription_id = LitJson.ExJsonData.HasField(data, "subscription_id") ? (int)data["subscription_id"] : -1;
                initial_bonus = (bool)data["initial_bonus"];
            }

            public bool CheckSellbydate()
            {
                // A zero start time means there is no sale window, so the item is always on sale.
                // Otherwise both ends are inclusive, so an item ending at 18:00 still sells at
                // exactly 18:00. With a start set but no end, end_ts is zero ticks and the check
                // returns false.
                if(start_ts.Ticks == 0) return true;

                SJTimer timer = MonoSingletonWithCreate<SJTimer>.GetInstance;
                if(start_ts <= timer.currentTime && timer.currentTime <= end_ts)
                {
                    return true;
                }
                return false;
            }

            public bool CheckLimitedPurchaseCount()
            {
                // Returns true only when a positive limit is exactly matched by the purchase
                // count.
                if(purchase_limit > 0 && (purchase_limit == purchase_count))
                {
                    return true;
                }
                return false;
            }

            public void Purchase()
            {
                // Records the purchase locally, stamping the shared timer's current time and
                // adding one to the count.
                last_updated = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
                purchase_count++;
            }
        }

        public class SubScriptionInfo
        {
            public readonly int id;
            public readonly string name;
            public readonly int carat;
            public readonly int day;
            public readonly int extend_day;
            public readonly int extend_reward;
            /// <summary>
            /// This is the only mutable field, and UpdateSubscriptionData sets it.
            /// </summary>
            public System.DateTime etime;

            public SubScriptionInfo(LitJson.JsonData data)
            {
                id = (int)data["id"];
                name = data["name"].ToString();
                carat = (int)data["carat"];
                day = (int)data["day"];
                extend_day = (int)data["extend_day"];
                extend_reward = (int)data["extend_reward"];
                etime = data["etime"] !=null ? SJTimer.ParseDateTime(data["etime"].ToString()) : new System.DateTime(0);
            }
        }
    }
}
