// Stand-in for the Google Play store billing plugin that GoogleIABHelper talks to on the device.
// No store is reached and nothing is paid: a purchase is answered as not paid (response_code 1)
// and the inventory holds nothing, so it never lets goods be granted.
using System;
using System.Text.Json.Nodes;

namespace GoogleIAB
{
    public static class GooglePlayBilling
    {
        public const int RESULT_OK = 0;
        public const int RESULT_NOT_PAID = 1;

        /// <summary>
        /// purchaseRequest is the server's issue_payload reply: store_product_id and payload. The
        /// answer is {"response_code", "message"}: not paid.
        /// </summary>
        public static void LaunchPurchaseFlow(string purchaseRequest, Action<string> onResult)
        {
            var answer = new JsonObject { ["response_code"] = RESULT_NOT_PAID, ["message"] = "purchase not paid" };
            onResult(answer.ToJsonString());
        }

        /// <summary>The owned, not yet consumed purchases, as a JSON array: none.</summary>
        public static void QueryInventory(Action<string> onResult)
        {
            onResult("[]");
        }

        /// <summary>Nothing is owned, so there is nothing to consume.</summary>
        public static void Consume(string purchaseToken)
        {
        }
    }
}
