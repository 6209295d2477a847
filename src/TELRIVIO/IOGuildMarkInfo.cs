/*
 * Builds lists of selectable guild-mark backgrounds, patterns and symbols from the "GuildMarkInfo"
 * JSON table. Each Set method fills its list lazily on first request, walking the entries of one
 * section and keeping only those whose Purchase flag is true. The result is cached in a field for
 * the life of the instance. The lookup methods search those cached lists by id and return a
 * default-valued struct when nothing matches, so a null strID in the result means not found.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace TELRIVIO
{
	public class IOGuildMarkInfo : BaseJsonIO<IOGuildMarkInfo>
	{
		public static readonly string FILE_NAME		= "GuildMarkInfo";

		public static readonly string BACK_GROUND	= "Background";
		public static readonly string PATTERN		= "Pattern";
		public static readonly string SYMBOL		= "Symbol";

		public static readonly string COLOR_RGB		= "RGB";
		public static readonly string PURCHASE		= "Purchase";
		public static readonly string GOLD			= "Gold";
		public static readonly string IMAGE_NAME	= "Image";
		public static readonly string CARAT			= "Carat";

		//====================================================================
		//--Struct 
		//====================================================================
		public struct BackgroundInfo
		{
			/// <summary>
			/// Holds the entry key from the Background section.
			/// </summary>
			public string strID;
			/// <summary>
			/// Only r, g and b are set from the table; alpha is never assigned and keeps the
			/// default 0 of a new struct.
			/// </summary>
			public Color color;
		}

		public struct PatternInfo
		{
			public string strID;
			public int nGold;
			public string ImageName;
		}

		public struct SymbolInfo
		{
			public string strID;
			public int nCarat;
			public string ImageName;
		}

		/// <summary>
		/// Holds one id for each of the three part lists.
		/// </summary>
		public struct GuildMarkInfo
		{
			public string BackID;
			public string PatternID;
			public string SymbolID;
		}

		//---Save Data
		List<BackgroundInfo> m_BackgroundList;
		/// <summary>
		/// Each list stays null until its getter or lookup first needs it.
		/// </summary>
		List<PatternInfo> m_PatternList;
		List<SymbolInfo> m_SymbolList;

		//==============================================================================
		//--
		//-- Constructor & Destructor
		//--
		//==============================================================================
		public IOGuildMarkInfo()
		{
			Load(FILE_NAME);
		}

		//==============================================================================
		//==============================================================================
		public List<BackgroundInfo> GetBackgroundList()
		{
			// Null is the only "not loaded" marker. After a load, even one that found no section,
			// the list is non-null.
			if (m_BackgroundList == null)
				SetBackgroundList();

			return m_BackgroundList;
		}
		//==============================================================================
		//==============================================================================
		public List<PatternInfo> GetPatternList()
		{
			if (m_PatternList == null)
				SetPatternList();
		
			return m_PatternList;
		}
		//==============================================================================
		//==============================================================================
		public List<SymbolInfo> GetSymbolList()
		{
			if (m_SymbolList == null)
				SetSymbolList();
			
			return m_SymbolList;
		}

		//==============================================================================
		//-- Data Get 함수
		//==============================================================================
		private void SetBackgroundList()
		{
			BackgroundInfo backData = new BackgroundInfo();
			// The list is created before the section check, so a missing section leaves an empty
			// list that is cached and never retried.
			m_BackgroundList = new List<BackgroundInfo>();
			JsonData json = data[BACK_GROUND];
			if (json == null)
			{
				Debug.Log("GuildMark Background data load fail");
				return;
			}

			string[] keyArr = new string[json.Keys.Count];

			for(int i = 0; i< json.Keys.Count; ++i)
			{
				json.Keys.CopyTo(keyArr, 0);
				JsonData dat = json[keyArr[i]];
				if(dat == null)
					continue;
				// Entries whose Purchase flag is false are left out of the list, so GetBackInfo
				// cannot find them either.
				if((bool)dat[PURCHASE] == false)
					continue;

				// backData is a struct, so Add stores a copy, and reusing the same variable on the
				// next pass does not change earlier items.
				backData.strID = keyArr[i];
				// The three values are read as floats in order; for example, RGB [1, 0.5, 0] gives
				// r = 1, g = 0.5, b = 0.
				backData.color.r = (float)dat[COLOR_RGB][0];
				backData.color.g = (float)dat[COLOR_RGB][1];
				backData.color.b = (float)dat[COLOR_RGB][2];

				m_BackgroundList.Add(backData);
			}
		}
		//==============================================================================
		//-- Data Get 함수
		//==============================================================================
		private void SetPatternList()
		{
			PatternInfo patternInfo = new PatternInfo();
			m_PatternList = new List<PatternInfo>();
			JsonData json = data[PATTERN];
			if (json == null)
			{
				Debug.Log("GuildMark Background data load fail");
				return;
			}

			string[] keyArr = new string[json.Keys.Count];
			for(int i = 0; i< json.Keys.Count; ++i)
			{
				json.Keys.CopyTo(keyArr, 0);
				JsonData dat = json[keyArr[i]];
				if(dat == null)
					continue;
				if((bool)dat[PURCHASE] == false)
					continue;

				patternInfo.strID = keyArr[i];
				// Patterns carry a Gold value and an image name instead of a color.
				patternInfo.nGold = (int)(dat[GOLD]);
				patternInfo.ImageName = dat[IMAGE_NAME].ToString();

				m_PatternList.Add(patternInfo);
			}
		}

		//==============================================================================
		//-- Data Get 함수
		//==============================================================================
		private void SetSymbolList()
		{
			SymbolInfo symbolInof = new SymbolInfo();
			m_SymbolList = new List<SymbolInfo>();
			JsonData json = data[SYMBOL];
			if (json == null)
			{
				Debug.Log("GuildMark Background data load fail");
				return;
			}

			string[] keyArr = new string[json.Keys.Count];
			for(int i = 0; i< json.Keys.Count; ++i)
			{
				json.Keys.CopyTo(keyArr, 0);
				JsonData dat = json[keyArr[i]];
				if(dat == null)
					continue;
				if((bool)dat[PURCHASE] == false)
					continue;

				symbolInof.strID = keyArr[i];
				// Symbols carry a Carat value and an image name.
				symbolInof.nCarat = (int)(dat[CARAT]);
				symbolInof.ImageName = dat[IMAGE_NAME].ToString();

				m_SymbolList.Add(symbolInof);
			}
		}
		//==============================================================================
		//--
		//-- IOGuildMarkInfo : Id를 통한 검색
		//--- ID를 이용해서 Backgroud 정보를 
		//==============================================================================
		public BackgroundInfo GetBackInfo(string id)
		{
			BackgroundInfo returnInfo = new BackgroundInfo();
			// Unlike the pattern and symbol lookups, this one does not return early on a null id.
			// Since string.Equals(null) is false, a null id still ends with the default struct.
			if (m_BackgroundList==null)
				SetBackgroundList();

			for (int i = 0; i < m_BackgroundList.Count; i++)
			{
				if (m_BackgroundList[i].strID.Equals(id))
				{
					// Stops at the first entry with the id.
					returnInfo = m_BackgroundList[i];
					break;
				}
			}
			return returnInfo;
		}
		//==============================================================================
		//==============================================================================
		public PatternInfo GetPatternInfo(string id)
		{
			PatternInfo returnInfo = new PatternInfo();
			// A null id returns the default struct without loading the list.
			if (id == null){
				return returnInfo;
			}

			if (m_PatternList==null)
				SetPatternList();

			for (int i = 0; i < m_PatternList.Count; i++)
			{
				if (m_PatternList[i].strID.Equals(id))
				{
					returnInfo = m_PatternList[i];
					break;
				}
			}
			return returnInfo;
		}
		//==============================================================================
		//==============================================================================
		public SymbolInfo GetSymbolInfo(string id)
		{
			SymbolInfo returnInfo = new SymbolInfo();
			if (id == null){
				return returnInfo;
			}

			if (m_SymbolList == null)
				SetSymbolList();

			for (int i = 0; i < m_SymbolList.Count; i++)
			{
				// The scan runs to the end of the list without stopping at a match.
				if (m_SymbolList[i].strID.Equals(id))
				{
					returnInfo = m_SymbolList[i];
				}
			}
			return returnInfo;
		}
	}
}
