/*
 * Reads crafting costs from EquipmentCraftInfo: gold as text and required materials as integer
 * pairs.
 */
using System.Collections.Generic;
using TELRIVIO;
using LitJson;

namespace TELRIVIO { 

public class EquipmentCraftInfo : BaseJsonIO<EquipmentCraftInfo>
{


    static public readonly string FILE_NAME = "EquipmentCraftInfo";
    static public readonly string KEY_GOLD = "Gold";
    static public readonly string KEY_NEED_ITEM = "NeedItem";

    public EquipmentCraftInfo()
    {
        Load(FILE_NAME);
    }


    public string GetRequireGold(string id)
    {
        return data.GetField(id).GetField(KEY_GOLD).ToString();
    }

    public bool IsCraftable(string id)
    {
        // An ID counts as craftable exactly when its entry is non-null.
        if(data[id] == null)
            return false;
        return true;
    }

    public List<int[]> GetRequiredMaterial(string id)
    {
        // Non-craftable IDs return null, not an empty list.
        if (IsCraftable(id) == false)
            return null;

        var matData = new List<int[]>();
        JsonData jReqMaterialData = data.GetField(id).GetField(KEY_NEED_ITEM);
        for (int i = 0; i < jReqMaterialData.Count; i++)
        {
            // Takes the first two values of each NeedItem entry, so [[5,2],[7,1]] yields {5,2} and
            // {7,1}.
            int[] arrMatData = new int[2] { (int)jReqMaterialData[i][0], (int)jReqMaterialData[i][1] };
            matData.Add(arrMatData);
        }

        return matData;
    }
}

}
