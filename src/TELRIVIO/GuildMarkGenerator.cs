/*
 * A singleton that holds guild mark textures. The constructor allocates a three-slot array with
 * only slot 0 filled, plus a separate own-guild texture, each 128 by 128 in RGBA4444.
 */
using UnityEngine;

namespace TELRIVIO
{
	public class GuildMarkGenerator : Singleton< GuildMarkGenerator >
	{
		public GuildMarkGenerator(){
			m_Textures = new Texture2D[3];

			m_Textures[0] = new Texture2D(128, 128, TextureFormat.RGBA4444, false);
			m_MyGuildMarkTexture = new Texture2D(128, 128, TextureFormat.RGBA4444, false);

		}

		private Texture2D[] m_Textures;
		private  Texture2D m_MyGuildMarkTexture;

		public Texture2D[] MarkTexture{
			get {
				return m_Textures;
			}
		}

		/// <summary>
		/// Each call allocates and returns a new texture. GetMyGuildMark instead returns the single
		/// texture made in the constructor.
		/// </summary>
		public Texture MarkGenerate(string backId, string PatternId, string symbolId, bool isMyGuildMark){
			Texture2D tex = new Texture2D (128, 128, TextureFormat.RGBA4444, false);

			return tex;

		}

		public Texture GetMyGuildMark(){
			return m_MyGuildMarkTexture;
		}
	}
}
