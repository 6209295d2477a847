// Stand-in for the Google Play store billing plugin that GoogleIABHelper talks to on the device.
// No store is reached and nothing is paid: a purchase is answered as not paid (response_code 1)
// and the inventory holds nothing, so it never lets goods be granted. Only a test's own call,
// ApproveNextPurchaseForTest, makes the next purchase go through; that purchase then stays owned
// (in the inventory) until it is consumed, as a store purchase does until it is delivered.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GoogleIAB
{
    public static class GooglePlayBilling
    {
        public const int RESULT_OK = 0;
        public const int RESULT_NOT_PAID = 1;

        static bool approveNext;
        static int orderCount;
        static readonly List<JsonObject> owned = new List<JsonObject>();

        /// <summary>Test hook: the next purchase flow succeeds.</summary>
        public static void ApproveNextPurchaseForTest()
        {
            approveNext = true;
        }

        /// <summary>
        /// purchaseRequest is the server's issue_payload reply: store_product_id and payload. The
        /// answer is {"response_code", "message"} and, when paid, "purchase" with orderId,
        /// productId, developerPayload (the payload as text) and purchaseToken.
        /// </summary>
        public static void LaunchPurchaseFlow(string purchaseRequest, Action<string> onResult)
        {
            JsonNode request = JsonNode.Parse(purchaseRequest);
            var answer = new JsonObject();

            if (!approveNext)
            {
                answer["response_code"] = RESULT_NOT_PAID;
                answer["message"] = "purchase not paid";
                onResult(answer.ToJsonString());
                return;
            }
            approveNext = false;

            orderCount++;
            var purchase = new JsonObject
            {
                ["orderId"] = "GPA.0000-" + orderCount,
                ["productId"] = request["store_product_id"]?.ToString(),
                ["developerPayload"] = request["payload"]?.ToString(),
                ["purchaseToken"] = "token-" + orderCount,
            };
            owned.Add(purchase);

            answer["response_code"] = RESULT_OK;
            answer["message"] = "";
            answer["purchase"] = purchase.DeepClone();
            onResult(answer.ToJsonString());
        }

        /// <summary>The owned, not yet consumed purchases, as a JSON array.</summary>
        public static void QueryInventory(Action<string> onResult)
        {
            var list = new JsonArray();
            foreach (var purchase in owned)
                list.Add(purchase.DeepClone());
            onResult(list.ToJsonString());
        }

        public static void Consume(string purchaseToken)
        {
            owned.RemoveAll(p => p["purchaseToken"]?.ToString() == purchaseToken);
        }
    }
}
