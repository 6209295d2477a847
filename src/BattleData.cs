/*
 * Holds a character's four JSON TextAssets and parses them on demand with LitJson into info,
 * skill, bullet-art and bullet-design definitions.
 */
using UnityEngine;
using LitJson;

public class BattleData : MonoBehaviour {
    public static string BATTLEDATA_ROOT = "Scripts/Battle/Data/";
    public TextAsset InfoScript;
    public TextAsset SkillScript;
    public TextAsset ArtScript;
    public TextAsset DesignScript;

    public BattleCharacterInfo Info;
    public BattleCharacterSkillDefs Skill;
    public BattleBulletArtDefCollection Art;
    public BattleBulletDesignDefCollection Design;

    public void Load() {
        // Each field is parsed only when its asset is assigned; a missing asset leaves that field
        // at its previous value.
        if (InfoScript != null) {
            Info = JsonMapper.ToObject<BattleCharacterInfo>(InfoScript.text);
        }
        if (SkillScript != null) {
            Skill = JsonMapper.ToObject<BattleCharacterSkillDefs>(SkillScript.text);
        }
        if (ArtScript != null) {
            Art = JsonMapper.ToObject<BattleBulletArtDefCollection>(ArtScript.text);
        }
        if (DesignScript != null) {
            Design = JsonMapper.ToObject<BattleBulletDesignDefCollection>(DesignScript.text);
        }
    }

    /// <summary>
    /// Drops the parsed definitions while the TextAssets stay, so Load can rebuild them.
    /// </summary>
    public void UnLoad() {
        Info = null;
        Skill = null;
        Art = null;
        Design = null;
    }
	
    /// <summary>
    /// True only when all four assets are assigned; it does not check whether Load has run.
    /// </summary>
    public bool Associated {
        get {
            return (ArtScript != null) &&
                (InfoScript != null) &&
                (SkillScript != null) &&
                (DesignScript != null);
        }
    }
}
