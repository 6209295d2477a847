/*
 * Returns the navigation route for a material id from MaterialNavigationInfo as a list of
 * integers.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

// ReSharper disable once CheckNamespace

namespace TELRIVIO
{
    public class MaterialNavigationInfo : BaseJsonIO<MaterialNavigationInfo>
    {

        #region Contruct

        public MaterialNavigationInfo()
        {
            Load(FILE_NAME);
        }

        public static readonly string FILE_NAME = "MaterialNavigationInfo";
        #endregion

        #region Local Method

        public List<int> GetMaterialRoute(string id)
        {
            var field = data.GetField(id);
            // An unknown id is only logged and yields an empty list, so callers get an empty route
            // rather than null.
            if (field == null)
            {
                Debug.Log(string.Format("ID:{0} No Route Found", id));
                return new List<int>();
            }

            List<int> ret = new List<int>();
            // Each array element is cast to int, and a new list is returned on every call.
            for (var i = 0; i < field.Count; i++)
            {
                ret.Add((int)field[i]);
            }

            return ret;
        }

        #endregion
    }
}
