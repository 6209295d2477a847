/*
 * Builds sprites from an image asset and a JSON metadata asset. Without sheet entries, one sprite
 * covers the whole texture; otherwise there is one sprite per entry, keyed by its position in the
 * list. get(-1) returns the single sprite, and other indexes return the matching sheet sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class SpriteSheet {
	public Sprite Single;
	public Dictionary<int, Sprite> Multi;

	public static SpriteSheet Create(TextAsset tex, TextAsset meta){
		var image = tex.bytes;
		var text = meta.text;
		var ss = LitJson.JsonMapper.ToObject<TextureMetaData>(text);
		Texture2D texture = new Texture2D(2, 2, TextureFormat.ETC_RGB4, false);
		// LoadImage resizes the texture to the decoded image, so the 2x2 size given above doesn't
		// limit it.
		texture.LoadImage(image);
		texture.filterMode = FilterMode.Bilinear;
		texture.Apply();

		SpriteSheet ss2 = null;
		if (ss.SheetDatas == null) {
			Sprite spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), ss.Pivot (), ss.PixelsPerUnits, 1, SpriteMeshType.Tight, ss.Border() );
			ss2 = new SpriteSheet ();
			ss2.setSingle (spr);

		} else {
			ss2 = new SpriteSheet ();
			for (var i = 0; i < ss.SheetDatas.Count; i++) {
				var sheetData = ss.SheetDatas [i];
				var spr = Sprite.Create(texture, sheetData.Rect(), sheetData.Pivot (), ss.PixelsPerUnits, 1, SpriteMeshType.Tight, sheetData.Border());
				ss2.add (i, spr);
			}
		}
		return ss2;
	} 
		
	public void setSingle(Sprite spr){
		Single = spr;
	}

	public void add(int idx, Sprite spr){
		if (Multi == null) {
			Multi = new Dictionary<int, Sprite> ();
		}
		// A repeated index keeps the sprite added first.
		if (!Multi.ContainsKey (idx)) {
			Multi.Add(idx, spr);
		}
	}

	public Sprite get(int idx){
		if (idx==-1) {
			return Single;
		} else {
			Sprite spr = null;
			// An unknown index returns null. Multi exists only after add has run, so a
			// single-sprite sheet is read with -1.
			Multi.TryGetValue (idx, out spr);
			return spr;
		}
	}
}
