/*
 * Reads the guild-war map layout from the "GuildWarMapInfo" JSON table. The map size is Map_X
 * times Map_Y. GetMapData and GetObjData copy that many entries from the flat TileData and
 * ObjectData arrays into int arrays, which are cached after the first call. Tile and image sizes
 * give how many tiles fit in the tile image. Per-tile properties under TileProperties tell whether
 * a tile allows movement and which object name it carries.
 */
using UnityEngine;
using LitJson;

namespace TELRIVIO
{
	public class IOGuildWarInfo : BaseJsonIO<IOGuildWarInfo>
	{
		public static readonly string FILE_NAME		= "GuildWarMapInfo";

		public static readonly string MAP_DATA		= "TileData";
		public static readonly string OBJ_DATA			= "ObjectData";

		public static readonly string MAP_SIZE_X	    = "Map_X";
		public static readonly string MAP_SIZE_Y	    = "Map_Y";

		public static readonly string TILE_PROPERTIES	= "TileProperties";

		public static readonly string IMAGE_SIZE_X	    = "ImageSize_X";
		public static readonly string IMAGE_SIZE_Y	    = "ImageSize_Y";
		public static readonly string TILE_SIZE_X		= "TileSize_X";
		public static readonly string TILE_SIZE_Y		= "TileSize_Y";

		public static readonly string MOVE		        = "Move";
        public static readonly string OBJECTNAME        = "Object";

		//====================================================================
		//====================================================================
		int [] m_MapData;
		/// <summary>
		/// Both arrays stay null until first requested and are never rebuilt afterwards.
		/// </summary>
		int [] m_ObjData;

		//==============================================================================
		//--
		//-- Constructor & Destructor
		//--
		//==============================================================================
		public IOGuildWarInfo()
		{
			Load(FILE_NAME);
		}

		//==============================================================================
		//--
		//-- Get 함수
		//==============================================================================
		public int[] GetMapData()
		{
			// For example, Map_X 10 and Map_Y 8 give 80, and the first 80 values of TileData are
			// copied in order.
			int mapSize = GetMapSizeX() * GetMapSizeY();
			JsonData jsonData = data[MAP_DATA];
			// The size and JSON array are fetched on every call but used only on the first. Later
			// calls return the cached array even if the table changes.
			if (m_MapData == null)
			{
				m_MapData = new int[mapSize];

				for(int i = 0; i < mapSize; i++)
				{
					m_MapData[i] = (int)jsonData[i];
				}
			}

			return m_MapData;
		}
		//==============================================================================
		//--
		//-- Get 함수
		//==============================================================================
		public int[] GetObjData()
		{
			int mapSize = GetMapSizeX() * GetMapSizeY();
			JsonData jsonData = data[OBJ_DATA];
			if (m_ObjData == null)
			{
				m_ObjData = new int[mapSize];

				for(int i = 0; i < mapSize; i++)
				{
					m_ObjData[i] = (int)jsonData[i];
				}
			}

			return m_ObjData;
		}
		//==============================================================================
		//--
		//-- Get 함수
		//==============================================================================
		public int GetMapSizeX()
		{ 
			// Unlike the tile-size getters, there is no null fallback here.
			return (int)data[MAP_SIZE_X];
		}
		//==============================================================================
		//--
		//-- Get 함수
		//==============================================================================
		public int GetMapSizeY()
		{ 
			return (int)data[MAP_SIZE_Y];
		}
		//==============================================================================
		//--
		//-- Get 함수
		//==============================================================================
		public int GetTileSizeX()
		{
			JsonData jsonData = data[TILE_SIZE_X];
			if (jsonData == null)
			{
				// A missing tile size counts as 1, which keeps the divisions in ImageTileCountX
				// and ImageTileCountY defined when the key is absent.
				return 1;
			}

			return (int)jsonData;
		}
		//==============================================================================
		//--
		//-- Get 함수
		//==============================================================================
		public int GetTileSizeY()
		{
			JsonData jsonData = data[TILE_SIZE_Y];
			if (jsonData == null)
			{
				return 1;
			}

			return (int)jsonData;
		}

		//==============================================================================
		//--
		//-- Get 함수
		//==============================================================================
		public int ImageTileCountX()
		{
			int TileSize = GetTileSizeX();
			JsonData jsonData = data[IMAGE_SIZE_X];
			if (jsonData == null)
			{
				// A missing image size reports one tile regardless of the tile size.
				return 1;
			}

			// Integer division drops any remainder: a 512-wide image with 64-wide tiles gives 8,
			// and a 500-wide image gives 7.
			return (int)jsonData / TileSize;
		}
		//==============================================================================
		//--
		//-- Get 함수
		//==============================================================================
		public int ImageTileCountY()
		{
			int TileSize = GetTileSizeY();
			JsonData jsonData = data[IMAGE_SIZE_Y];
			if (jsonData == null)
			{
				return 1;
			}

			return (int)jsonData / TileSize;
		}

		//==============================================================================
		//--
		//-- Get 함수
		//==============================================================================
		public bool IsCanMove(string TileID)
		{
			// Movement is allowed by default: a missing TileProperties section, tile entry or Move
			// value each returns true.
			JsonData TileData = data[TILE_PROPERTIES];
			if (TileData==null)
			{
				return true;
			}

			JsonData info = TileData[TileID];
			if (info==null)
			{
				return true;
			}

			JsonData moveData = info[MOVE];
			if (moveData==null)
			{
				return true;
			}
	
			// The value is turned into text and parsed with Convert.ToBoolean, which accepts
			// "True" or "False" in any letter case.
			return System.Convert.ToBoolean(moveData.ToString());
		}

        //==============================================================================
        //--
        //-- Get 함수
        //==============================================================================
        public string GetTileObjName(string TileID)
        {
            // Uses the same three-level lookup as IsCanMove, but each missing level yields null
            // instead of true.
            JsonData TileData = data[TILE_PROPERTIES];
            if (TileData == null)
            {
                return null;
            }

            JsonData info = TileData[TileID];
            if (info == null)
            {
                return null;
            }

            JsonData moveData = info[OBJECTNAME];
            if (moveData == null)
            {
                return null;
            }

            // Here the local named moveData holds the Object value, and its text form is returned.
            return moveData.ToString();
        }
	}
}
