using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The effect items of one animation clip (state), each keyed by the frame it fires on.
/// </summary>
[System.Serializable]
public class CharacterFxState {
	public string Name;

	[XmlArray]
	[XmlArrayItem(typeof(CharacterFxDataItem))]
	public List<CharacterFxDataItem> Items = new List<CharacterFxDataItem>();

	/// <summary>
	/// Every item of the given frame, in list order; empty when there is none.
	/// </summary>
	public List<CharacterFxDataItem> Find(int frame) {
		return Items.FindAll(i => i.Frame == frame);
	}
}
