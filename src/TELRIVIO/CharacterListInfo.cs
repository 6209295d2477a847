/*
 * Loads CharacterListInfo and exposes its CharacterList array as a list of ints.
 */
using System.Collections.Generic;
using LitJson;

namespace TELRIVIO {
    public class CharacterListInfo : BaseJsonIO<CharacterListInfo>
    {

        public static readonly string FILE_NAME = "CharacterListInfo";
        public static readonly string KEY_LIST = "CharacterList";

        public CharacterListInfo()
        {
            Load(FILE_NAME);
        }

        /// <summary>
        /// Builds a fresh list on every call, keeping the array order and casting each element to
        /// int.
        /// </summary>
        public List<int> GetCharacterList()
        {
            List<int> lstData = new List<int>();
            JsonData jChList = data.GetField(KEY_LIST);

            for (int i = 0; i < jChList.Count; i++)
            {
                lstData.Add((int)jChList[i]);
            }


            return lstData;
        }
    }
}
