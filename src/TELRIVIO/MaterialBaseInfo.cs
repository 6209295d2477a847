/*
 * Reads the Name, Description and Icon fields of a material entry from MaterialBaseInfo by
 * material id. Each getter looks the id up and returns that field as text, and LegoSystemInfo uses
 * GetName for the detach material.
 */
using UnityEngine;

using LitJson;

// ReSharper disable once CheckNamespace
namespace TELRIVIO
{
    public class MaterialBaseInfo : BaseJsonIO<MaterialBaseInfo>
    {
        #region Contruct

        public static readonly string FILE_NAME = "MaterialBaseInfo";
        
        public MaterialBaseInfo()
        {
            Load(FILE_NAME);
        }
        #endregion

        #region Local  Variables

        /// <summary>
        /// Field names inside each material entry, public so other code can use the same keys.
        /// </summary>
        public static readonly string KEY_NAME = "Name";
        public static readonly string KEY_DESC = "Description";
        public static readonly string KEY_ICON = "Icon";
        
        #endregion

        #region Local Method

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
            return data.GetField(id).GetField(KEY_ICON).ToString();
        }

        #endregion
    }
}
