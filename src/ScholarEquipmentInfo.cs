using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class ScholarEquipmentInfo : BaseJsonIO<ScholarEquipmentInfo>
{
	public ScholarEquipmentInfo() { base.Load(FILE_NAME); }
	private static readonly string FILE_NAME = "ScholarEquipmentInfo";

	// A function which checks if matching hero is registered in JSON file
	public bool HasMatchingHero(int id){
		// The JSON is keyed by the equipment id as a string, so the int is converted before the
		// lookup.
		return data.HasField( id.ToString() );
	}

	// A function which lets you get character id that can equip with argued equipment
	public List<int> GetMatchingHero(int id){
		// Throws if the id is absent, so check HasMatchingHero first; the entry must be an array
		// of ints.
		return JsonMapper.ToObject<List<int>>( data.GetField(id.ToString()).ToJson() );
	}

}
