/*
 * Shows a bundle of rewards from the server with a countdown to its reset. On enable it requests
 * the bundle if none is loaded, and each frame it rewrites the hours-and-minutes label. Once the
 * reset time has passed it asks the server again. A response stores the id, materials and reset
 * time and fills one icon slot for each material.
 */
using UnityEngine;

public class MarketFixedReward : MonoBehaviour
{
    public System.DateTime resetTime;

    public int id;
    public LitJson.JsonData materialData;

    public bool haveData;

    [SerializeField]
    private GameObject[] iconGos;
    [SerializeField]
    private UITexture[] icons;
    [SerializeField]
    private UILabel[] counts;

    [SerializeField]
    private UILabel remainTime;

    System.TimeSpan remain;

    void OnEnable()
    {
        if(!haveData)
        {
            RequestFixedReward();
        }
    }

    void Update()
    {
        if(haveData)
        {
            remain = resetTime - MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
            // Hours and Minutes leave out whole days, so 1 day 2 hours 5 minutes left shows 2
            // hours 5 minutes.
            if(remain > System.TimeSpan.Zero)
            {
            remainTime.text = string.Format("{0}{1} {2}{3}", 
                                                 remain.Hours, Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Unit_Hour"),
                                                 remain.Minutes, Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Unit_Minute"));
            }
            else 
            {
                // When the countdown is no longer positive, the bundle is requested again.
                RequestFixedReward();
            }
        }
        
    }

    void RequestFixedReward()
    {
        MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("get_treasure_market_fixed_reward", new LitJson.JsonData(), ResponsFixedReward, OnFail, true, true);
    }

    void ResponsFixedReward(LitJson.JsonData data)
    {
        id = (int)LitJson.ExJsonData.GetField(data, "id");
        materialData = LitJson.ExJsonData.GetField(LitJson.ExJsonData.GetField(data, "reward"), "materials");
        // The reset time is read with DateTime.Parse, not the timer's own parser used for the shop
        // timestamps.
        resetTime = System.DateTime.Parse(LitJson.ExJsonData.GetField(data, "etime").ToString());
        haveData = true;
        // Slots beyond the material count are hidden, and materials beyond the slot count are not
        // shown.
        for(int i=0; i<iconGos.Length; i++)
        {
            if(i < materialData.Count)
            {
                iconGos[i].SetActive(true);
                string baseID = LitJson.ExJsonData.GetField(materialData[i], "base").ToString();
                // Characters four and five of the base id pick the icon table: "01" uses equipment
                // info, and anything else uses material info.
                if(baseID.Substring(3,2) == "01"){
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, Singleton<TELRIVIO.EquipmentBaseInfo>.GetInstance.GetIcon(baseID), icons[i]);
                }else{
                    MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, Singleton<TELRIVIO.MaterialBaseInfo>.GetInstance.GetIcon(baseID), icons[i]);
                }
                counts[i].text = LitJson.ExJsonData.GetField(materialData[i], "amount").ToString();
            }
            else 
            {
                iconGos[i].SetActive(false);
            }
        }
        Debug.Log(resetTime);
    }

    void OnFail(string msg)
    {
        Debug.Log(msg);
    }
}
