/*
 * Reads the name, description, icon, required level and stats of each equipment item from
 * EquipmentBaseInfo, keyed by equipment ID.
 */
using TELRIVIO;
using LitJson;

namespace TELRIVIO {
    public class EquipmentBaseInfo : BaseJsonIO<EquipmentBaseInfo>
    {
            static public readonly string FILE_NAME = "EquipmentBaseInfo";
            static public readonly string KEY_NAME = "Name";
            static public readonly string KEY_DESC = "Description";
            static public readonly string KEY_ICON = "Icon";
            static public readonly string KEY_REQUIRED_EQUIPD_LV = "RequiredEquipLevel";
            static public readonly string KEY_EQUIPMENT_STATUS = "EquipmentStatus";

        public EquipmentBaseInfo()
        {
            Load(FILE_NAME);
        }

        /// <summary>
        /// Name and description have no fallback, so a bad ID raises an error from the lookup.
        /// </summary>
        public string GetName(string id)
        {
            return data.GetField(id).GetField(KEY_NAME).ToString();
        }

        public string GetDescription(string id)
        {
            return data.GetField(id).GetField(KEY_DESC).ToString();

        }
        public string GetIcon(string id)
        {
            try
            {
                // Any failure logs the ID and returns an empty icon name.
                return data.GetField(id).GetField(KEY_ICON).ToString();
            }
            catch
            {
                UnityEngine.Debug.LogError(string.Format("{0} is not appropriate ID", id));
                return string.Empty;
            }
           
        }

        public int GetRequiredEquipLv(string id)
        {
            try
            {
                // The level is parsed from its string form, so both numeric and numeric-string
                // values work. On any failure it logs the ID and returns 9999.
                return int.Parse(data.GetField(id).GetField(KEY_REQUIRED_EQUIPD_LV).ToString());
            }
            catch
            {
                UnityEngine.Debug.LogError(string.Format("{0} is not appropriate ID", id));
                return 9999;
            }
        }

        public CommonStats GetEquipStats(string id)
        {
            // Stats come from the EquipmentStatus sub-entry, passed with 0f.
            return new CommonStats(data.GetField(id).GetField(KEY_EQUIPMENT_STATUS), 0f);
        }
    }
    

}
