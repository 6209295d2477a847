/*
 * Singleton front for in-app billing. Initialize picks one IABHelper subclass from the store type,
 * once, and the other methods forward to it. Every forwarding method returns silently until a
 * helper exists, so calls made before Initialize are dropped.
 */
using UnityEngine;

public class IABManager : MonoSingleton<IABManager>
{
    private IABHelper _iabHelper;

	private void Start()
	{
		
		InitializeSingleton ();
	}

    public void Initialize()
    {
        // Only the first successful call builds a helper, and later calls keep it.
        if (_iabHelper != null) {
			return;
		}
		
		IABHelper.StoreType currentStore = IABHelper.GetStoreType();
		switch (currentStore) {
		case IABHelper.StoreType.GOOGLE:
			_iabHelper = new GoogleIABHelper ();			

			break;

		case IABHelper.StoreType.NAVER:
			_iabHelper = new NStoreIABHelper ();
			break;

		case IABHelper.StoreType.ONESTORE:
			_iabHelper = new TStoreIABHelper ();
			break;
		
		// NONE or IOS leaves _iabHelper null, so every forwarding call is skipped and a later
		// Initialize call tries again.
		default:
			Debug.LogError ("Can not initialized iab helper.");
			return;
		}
		
		if (_iabHelper != null) {
			_iabHelper.Initialize();
		}
    }

    public void BillingStart(int marketType, string productId, GameObject rewardPopupUI)
    {
        if (_iabHelper == null) {
			return;
		}
		_iabHelper.BillingStart (marketType, productId, rewardPopupUI);
    }

	public void BillingEnd(string response) 
    {
        Debug.Log ("= BillingEnd");
        if (_iabHelper == null) {
            Debug.Log ("iabHelper NUll ");
			return;
		}
        _iabHelper.BillingEnd(response);
    }

    public void Delivery(string receipts)
    {
        if (_iabHelper == null)
        {
            return;
        }
        _iabHelper.Delivery(receipts);
    }

    public void QueryInventory()
    {
        if (_iabHelper == null)
        {
            return;
        }
        Debug.Log("======QueryInventory");
        // This forwards to the helper's reQueryInventory, not its QueryInventory.
        _iabHelper.reQueryInventory();
    }

    public void EndQueryInventory()
    {
    }
}
