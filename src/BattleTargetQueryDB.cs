/*
 * Loads a table of named target queries from a JSON text asset when the singleton is set up, then
 * answers lookups by name. Query returns the matching items and, if there are none, retries along
 * a chain of fallback queries; Count returns how many targets a named query matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SmoothMoves;


public class BattleTargetQueryDB : MonoSingletonBreakable<BattleTargetQueryDB>
{
	// 查詢表文件
	public TextAsset DBScript;

	// 查詢的 BattleCamera
	public Camera BattleCamera;

	// Target Query DB
	private Dictionary<string, BattleTargetQueryDef> Database = new Dictionary<string, BattleTargetQueryDef> ();

	void Awake ()
	{
		InitializeSingleton (() => {
			Database = LitJson.JsonMapper.ToObject<Dictionary<string, BattleTargetQueryDef>> (DBScript.text);
		});
	}

	// 使用 query 查詢
	// 查詢流程開始會先判斷是否有可用 queryParam
	// 若無可使用則 recursive 的使用 queryParam.Next
	public BattleTargetQueryResults Query (BattleCharacter requester, string query, QueryParamData queryParam = null)
	{
		BattleTargetQueryResults result = new BattleTargetQueryResults ();
		BattleTargetQueryDef commandDef = null;

		if (Database.TryGetValue (query, out commandDef)) {
			result.Items = commandDef.Query (requester, queryParam);
		}
		// When the lookup gave no items and the parameter has a Next link, the search restarts
		// with Next's query name and parameters. A chain A, then B, then C is tried in order until
		// one returns items or the chain ends, and the last attempt's result is returned even if
		// it is empty.
		if (result.Items.Count == 0 && queryParam != null && queryParam.Next != null) {
			return Query (requester, queryParam.Next.Query, queryParam.Next.QueryParam);
		}

		return result;
	}

	// 使用 query 查詢數量
	public int Count (BattleCharacter requester, string query, QueryParamData queryParam)
	{
		BattleTargetQueryDef commandDef = null;

		if (Database.TryGetValue (query, out commandDef)) {
			return commandDef.Count (requester, queryParam);
		} else {
			// An unknown query name counts as zero matches.
			return 0;
		}
	}
}
