/*
 * Plain value pairing a hero id with an equip position.
 */
using UnityEngine;

using LitJson;

namespace TELRIVIO {
	public struct MaterialToHero
	{
		public int heroId;
		public int equipPos;

		public MaterialToHero(int _heroId, int _equipPos)
		{
			heroId = _heroId;
			equipPos = _equipPos;
		}
	};
}
