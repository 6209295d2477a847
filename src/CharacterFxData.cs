/*
 * Holds per-state lists of effect items kept as XML, plus a factory that creates item subclasses
 * from kind strings. Load deserializes a byte array. Save drops states with no items and writes
 * indented UTF-8 XML to a file. GetState creates a missing state on lookup, so asking for states
 * grows the list.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

[System.Serializable]
[XmlRoot("CharacterFXData")]
public class CharacterFxData {
	[XmlArray]
	[XmlArrayItem(typeof(CharacterFxState))]
	public List<CharacterFxState> States = new List<CharacterFxState>();
	
	/// <summary>
	/// Never returns null, because an unknown name first adds an empty state. Names must match
	/// exactly; with duplicates, the first match wins.
	/// </summary>
	public CharacterFxState GetState(string state) {
		if (States.Find(s => 
			s.Name == state
		    ) == null )
		{
			States.Add(new CharacterFxState() {
				Name = state,
			});
		}
		return States.Find(s => 
			s.Name == state
		    );
	}
	
	public static CharacterFxData Load(byte[] bytes)
	{
		XmlSerializer deserializer = new XmlSerializer(typeof(CharacterFxData));
		MemoryStream memory = new MemoryStream(bytes);
		CharacterFxData specData = deserializer.Deserialize(memory) as CharacterFxData;
		memory.Close();
		return specData;
	}
	
	public static void Save(string path, CharacterFxData data)
	{
		// Changes the passed data itself: empty states are removed from it, not only left out of
		// the file.
		data.States.RemoveAll(s => s.Items.Count == 0);
		
		System.Type[] types = new System.Type[] {
			typeof( CharacterFxData ),
		};
		
		XmlSerializer serializer = new XmlSerializer(typeof(CharacterFxData), types);
		using(FileStream stream = new FileStream(path, FileMode.Create)){
			using (XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8))
			{
				writer.Formatting = Formatting.Indented;
				serializer.Serialize (writer, data);
			}
		}
	}
}

public class CharacterFxDataItemFactory {
	/// <summary>
	/// Accepts exactly the two names GetItemNames returns; any other kind throws.
	/// </summary>
	public static CharacterFxDataItem Create(string kind)
	{
		switch(kind)
		{
		case "sprite_animation":
			return new CharacterFxSpriteAnimation();
		case "mesh_effect":
			return new CharacterMeshEffect();
		}
		throw new System.Exception("This shoundn't be happened");
	}
	
	public static string[] GetItemNames()
	{
        return new string[] { "sprite_animation", "mesh_effect" };
	}
}

/// <summary>
/// XmlInclude lets the serializer write and read the concrete subclass of each item held in a
/// state's list.
/// </summary>
[XmlInclude(typeof( CharacterFxSpriteAnimation ))]
[XmlInclude(typeof( CharacterMeshEffect ))]
public abstract class CharacterFxDataItem {
	public string Name;
	public int Frame;
	public float Duration;
    public float UnDockingTime;
	public Vector3 LocalPosition;
	public Vector3 LocalRotation;
	public string AttachedBoneName = "None";
	public Vector3 LocalScale = Vector3.one;
}

public class CharacterFxSpriteAnimation : CharacterFxDataItem
{
	public CharacterFxSpriteAnimation() {
		this.Name = "put_sprite_animation_prefab";
	}
}

public class CharacterMeshEffect : CharacterFxDataItem
{
    public CharacterMeshEffect()
    {
        this.Name = "put_mesh_effect_prefab";
    }
}
