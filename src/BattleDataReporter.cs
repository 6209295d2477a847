/*
 * Collects per-battle values under string keys in two lazily created dictionaries, one for strings
 * and one for floats, and merges them into one LitJson object on request. Callers record values
 * during a battle, read them all through GetJSONData and drop them with ClearRecord. Recording
 * after a clear starts new, empty dictionaries.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class BattleDataReporter : Singleton<BattleDataReporter>
{
	public enum RecordType
	{
		RecordMax,
		RecordMin,
		RecordLast,
		RecordFirst,
		RecordSum
	}

	Dictionary<string,string> dataDics;
	Dictionary<string ,float> dataDicf;
	
	public void ClearRecord()
	{
		dataDics = null;
		dataDicf = null;
	}
	public void RecordBattleData(string key,string data,RecordType rType = RecordType.RecordLast)
	{
		if (dataDics == null)
		{
			dataDics = new Dictionary<string, string>();
		}
		// For strings only RecordFirst keeps an existing value; every other type overwrites it, so
		// Max, Min and Sum act like Last here.
		if (dataDics.ContainsKey(key))
		{
			if (rType == RecordType.RecordFirst)
				return;
			else
				dataDics[key] = data;
		}else
		{
			dataDics.Add(key,data);
		}
		
	}
	
	public void RecordBattleData(string key,float data,RecordType rType = RecordType.RecordLast)
	{
		if (dataDicf == null)
		{
			dataDicf = new Dictionary<string, float>();
		}
		if (dataDicf.ContainsKey(key))
		{
			// Worked example with a stored 5: RecordMin with 3 stores 3, RecordMax with 3 keeps 5,
			// and RecordSum with 3 stores 8.
			if (rType == RecordType.RecordMin)
			{
				if (dataDicf[key] > data)
				{
					dataDicf[key] = data;
				}
			}
			else if (rType == RecordType.RecordMax)
			{
				if (dataDicf[key] < data)
				{
					dataDicf[key] = data;
				}
			}
			else if (rType == RecordType.RecordFirst)
			{
				return;
			}
			else if (rType == RecordType.RecordSum)
			{
				dataDicf[key] += data;
			}
			else if (rType == RecordType.RecordLast)
			{
				dataDicf[key] = data;
			}
			
		}
		else
		{
			dataDicf.Add(key,data);
		}
		
	}
	public JsonData GetJSONData()
	{
		
		JsonData jo = new JsonData();
		if(dataDics != null)
		{
			foreach(KeyValuePair<string, string> _kv in dataDics)
			{
				jo[_kv.Key] = _kv.Value;
			}
		}
		if (dataDicf != null)
		{
			// Float entries are written after string entries, so a key recorded in both ends up
			// with the float value.
			foreach(KeyValuePair<string, float> _kv in dataDicf)
			{
				jo[_kv.Key] = _kv.Value;
			}
		}
		return jo;
	}
}
