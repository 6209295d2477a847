/*
 * Base for store billing helpers. Every virtual method is empty, so each subclass overrides only
 * the steps its store needs. The static GetStoreType chooses which store the app uses.
 */
using UnityEngine;

public class IABHelper
{
    public enum StoreType
    {
        NONE = -1,
        GOOGLE = 0,
        NAVER,
        ONESTORE,
        IOS
    }

    public static IABHelper.StoreType GetStoreType() 
    {
        IABHelper.StoreType store = IABHelper.StoreType.NONE;

		// The NONE start value is overwritten at once, so this always returns GOOGLE.
		store = IABHelper.StoreType.GOOGLE;

		if (Application.platform != RuntimePlatform.Android) {
			return store;
		}

        using (AndroidJavaClass jc=  new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                // On Android the value is also passed as its int (GOOGLE is 0) to the current
                // activity's SetStoreType.
                activity.Call("SetStoreType",(int)store);
            }
        }

        return store;
    }

    public virtual void Initialize()
    {
    }

    public virtual void BillingStart(int marketType, string productId, GameObject rewardPopupUI)
    {
    }

    public virtual void BillingEnd(string response)
    {
    }

    public virtual void Delivery(string receipts)
    {
    }

    public virtual void QueryInventory()
    {
    }

    public virtual void reQueryInventory()
    {
    }

    public virtual void LaunchPurchaseFlow(string data)
    {
    }
}
