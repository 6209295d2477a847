 /*
  * Reads character evolution requirements and stats from CharacterEvolutionInfo, where each
  * character ID maps to entries keyed by the next evolution step. Three getters read the material
  * ID, the material count and the gold cost of a step. Stats builds CommonStats from the step's
  * entry. If the requested character is missing, each method logs the miss and continues with a
  * fixed fallback character ID.
  */
 using LitJson;
using UnityEngine;
 

namespace TELRIVIO {
    public class CharacterEvolutionInfo : BaseJsonIO<CharacterEvolutionInfo>
    {

        public static readonly string FILE_NAME = "CharacterEvolutionInfo";
        public static readonly string KEY_REQUIRE_MATERIAL_ID = "RequiredEvolutionMaterialId";
        public static readonly string KEY_REQUIRE_MATERIAL_COUNT = "RequiredEvolutionMaterialCount";
        public static readonly string KEY_EVOLUTION_COST = "RequiredEvolutionGoldCost";

        public CharacterEvolutionInfo()
        {
            Load(FILE_NAME);
        }

        /// <summary>
        /// The log message prints the character ID before the file name because of the {1}/{0}
        /// order. Any exception while reading or casting the field returns 0.
        /// </summary>
        public int RequireMaterialID(string characterID, string nextEvolution)
        {
            if (!data.HasField(characterID))
            {
                Debug.Log(string.Format("There's No ID: \"{1}\" in {0}", FILE_NAME, characterID));
                // This fallback ID is shared by all four lookups, and the step lookup then runs
                // against that character's entry.
                characterID = "200110101";
            }
                        

            JsonData jCharacter = data.GetField(characterID);
            JsonData jEvolution = jCharacter.GetField(nextEvolution);
            try
            {
                return (int)jEvolution.GetField(KEY_REQUIRE_MATERIAL_ID);
            }
            catch
            {
                return 0;
            }
        }

        public int RequireMaterialCount(string characterID, string nextEvolution)
        {
            if (!data.HasField(characterID))
            {
                Debug.Log(string.Format("There's No ID: \"{1}\" in {0}", FILE_NAME, characterID));
                characterID = "200110101";
            }

            JsonData jCharacter = data.GetField(characterID);
            JsonData jEvolution = jCharacter.GetField(nextEvolution);
            try
            {
                return (int)jEvolution.GetField(KEY_REQUIRE_MATERIAL_COUNT);
            }
            catch
            {
                return 0;
            }
        }

        public int RequireEvolutionCost(string characterID, string nextEvolution)
        {
            if (!data.HasField(characterID))
            {
                Debug.Log(string.Format("There's No ID: \"{1}\" in {0}", FILE_NAME, characterID));
                characterID = "200110101";
            }

            JsonData jCharacter = data.GetField(characterID);
            JsonData jEvolution = jCharacter.GetField(nextEvolution);
            try
            {
                return (int)jEvolution.GetField(KEY_EVOLUTION_COST);
            }
            catch
            {
                return 0;
            }
        }

        public CommonStats Stats(string characterID, string nextEvolution)
        {
                     
            if (!data.HasField(characterID))
            {
                Debug.Log(string.Format("There's No ID: \"{1}\" in {0}", FILE_NAME, characterID));
                characterID = "200110101";
            }
            
            JsonData jCharacter = data.GetField(characterID);
            JsonData jEvolution = jCharacter.GetField(nextEvolution);

            // Steps above 0 build stats from the step entry with 1f, so "2" reads entry "2". A
            // step of "0" returns a default CommonStats. A non-numeric step makes int.Parse throw.
            if (int.Parse(nextEvolution) > 0)
            {
                return new CommonStats(jEvolution, 1f);
            }
            else//기본 상태 일 때
            {
                return new CommonStats();
            }
        }
    }
}
