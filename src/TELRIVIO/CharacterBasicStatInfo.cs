/*
 * Loads CharacterBasicStatInfo and turns one character's entry into CommonStats.
 */
using LitJson;

namespace TELRIVIO {
    public class CharacterBasicStatInfo : BaseJsonIO<CharacterBasicStatInfo>
    {
        static readonly string FILE_NAME = "CharacterBasicStatInfo";

        public CharacterBasicStatInfo()
        {
            Load(FILE_NAME);
        }

        public CommonStats GetStat(string id)
        {
            // Passes the raw entry for the id with 0f as the second CommonStats argument.
            return new CommonStats(data.GetField(id), 0f);
        }
    }
}
