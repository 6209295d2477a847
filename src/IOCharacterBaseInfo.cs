/*
 * Serves per-character base data from the "CharacterBaseInfo" JSON table, keyed by character id.
 * Each getter first calls LoadData. On the first use of an id, LoadData deserializes that id's
 * JSON section into a CharacterBaseInfoInst and caches it in instPool. Later calls for the same id
 * read the cached object. The pool is static and the constructor replaces it, so constructing the
 * class discards whatever was cached. IsAvailableId checks only the raw table, so callers can test
 * an id before any getter needs it.
 */
using System.Collections.Generic;
using LitJson;

public class IOCharacterBaseInfo : BaseJsonIO<IOCharacterBaseInfo> 
{
	/// <summary>
	/// Maps each id to its deserialized entry. Only LoadData fills it and nothing removes entries,
	/// so each id is converted at most once per constructed instance.
	/// </summary>
	static Dictionary<string, CharacterBaseInfoInst> instPool;

    //==============================================================================
    //--
    //-- Constructor & Destructor
    //--
    //==============================================================================
    public IOCharacterBaseInfo()
    {
        // Load runs first so that `data` is ready before any lookup; the pool is then reset to
        // empty.
        Load("CharacterBaseInfo");
        instPool = new Dictionary<string, CharacterBaseInfoInst>();
    }

    //===============================================================================
    //===============================================================================
    public void LoadData(string id)
    {   
        // Cached ids skip both the lookup and the conversion. Once an id's entry is stored, it is
        // never refreshed from `data`.
        if (instPool.ContainsKey(id) == false)
        {
            // No null check follows, so the id must exist in the table; IsAvailableId can confirm
            // that beforehand.
            var contentData = data.GetField(id);
            // The section is turned back into JSON text, and LitJson maps that text onto the
            // public fields of CharacterBaseInfoInst by matching JSON keys to field names.
            instPool.Add(id, JsonMapper.ToObject<CharacterBaseInfoInst>(contentData.ToJson()));
        }
    }


    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : Id를 통한 검색
    //--- Id 데이터 존재 여부 확인
    //==============================================================================
    public bool IsAvailableId(string id)
    {
        // Reads `data` directly and does not touch instPool.
        return data.HasField(id);
    }

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 이름
    //==============================================================================
    public string GetName(string id)
    {
        // Every getter below follows the same two steps: populate the cache for the id, then read
        // one field of the cached entry.
        LoadData(id);
        return instPool[id].Name;
    }

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 설명
    //==============================================================================
    public string GetDesc(string id)
    {
        LoadData(id);
        return instPool[id].Description;
    }

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 아이콘
    //==============================================================================
    public string GetIcon(string id)
    {
        LoadData(id);
        return instPool[id].Icon;
    }

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 공격형태 1
    //==============================================================================
    public string GetAttackRange(string id)
    {
        LoadData(id);
        return instPool[id].AttackRange;
    }

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 공격형태 2
    //==============================================================================
    public string GetAttackType(string id)
    {
        LoadData(id);
        return instPool[id].AttackType;
    }

	//==============================================================================
	//--
	//-- IOCharacterBaseInfo : 공격형태 3
	//==============================================================================
	public string GetAttackCode(string id)
	{
        LoadData(id);
        return instPool[id].AttackCode;
	}

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 속성
    //==============================================================================
   public string GetElement(string id)
    {
        LoadData(id);
        return instPool[id].Element;
    }

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 장비 슬롯
    //==============================================================================
    public string[] GetEquipmentSlot(string id)
    {
        LoadData(id);
        // Returns the array held by the cached entry itself, so any change a caller makes shows up
        // in every later call for that id.
        return instPool[id].EquipmentSlot;
    }

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 성별
    //==============================================================================
    public string GetGender(string id)
    {
        LoadData(id);
		return instPool[id].Gender;
    }

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 초기 등급
    //==============================================================================
    public int GetInitGrade(string id)
    {
        LoadData(id);
        // A zero here is replaced with 1 after a warning. That covers a stored 0 and also the int
        // default left when the section has no InitGrade key. For example, an entry with no
        // InitGrade key returns 1, never 0.
        int initGrade = instPool[id].InitGrade;
        if(initGrade == 0)
        {
            UnityEngine.Debug.LogWarningFormat("InitGrade of {0} is zero", id);
            initGrade = 1;
        }
        return initGrade;
    }

	//==============================================================================
	//--
	//-- IOCharacterBaseInfo : 진로 분류
	//==============================================================================
	public string GetScholarship(string id)
	{
        LoadData(id);
        return instPool[id].Scholarship;
	}

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 스탯 분류
    //==============================================================================
    public string GetStat(string id)
    {
        LoadData(id);
        return instPool[id].Stat;
    }

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 에셋
    //==============================================================================
    public Asset GetAsset(string id)
    {
        // Asset is a struct, so the caller gets a copy, and changing it does not alter the cached
        // entry.
        LoadData(id);
        return instPool[id].Asset;
    }

    //==============================================================================
    //--
    //-- IOCharacterBaseInfo : 덱 조건
    //==============================================================================
    public List<string> GetDeckConditions(string id)
    {
        LoadData(id);
        // Builds a new list on each call in a fixed order: AttackRange, AttackType, Element,
        // Gender, Scholarship. AttackCode and Stat are not included. Code that reads positions
        // from this list depends on that order.
        return new List<string> { 
            instPool[id].AttackRange, 
            instPool[id].AttackType, 
            instPool[id].Element, 
            instPool[id].Gender, 
            instPool[id].Scholarship 
        };
    }


    //==============================================================================
    //--
    //-- Data Struct
    //==============================================================================
    public class CharacterBaseInfoInst
    {
        /// <summary>
        /// Field names must match the JSON keys of a character section for LitJson to fill them.
        /// Fields with no matching key keep their default values.
        /// </summary>
        public Asset Asset;

        public string Name;
        public string Description;
        public string Icon;

        public string AttackRange;
        public string AttackType;
        public string AttackCode;
        public string Element;
        public string[] EquipmentSlot;

        public string Gender;
        public int InitGrade;

        public string Scholarship;
        public string Stat;
    }

    //==============================================================================
    //--
    //-- Visual Components
    //==============================================================================
    public struct Asset
    {
        /// <summary>
        /// Held by value inside each CharacterBaseInfoInst and filled from the nested JSON object
        /// under the Asset key.
        /// </summary>
        public string Base;
        public float Size;
        public string Varient;
    }
}
