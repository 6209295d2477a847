/*
 * Gathers every UISprite, inactive ones included, under the target prefabs into the sprites list,
 * and can point all of them at one atlas. FindSprites must fill the list before Change or ClearAll
 * use it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChangeAtlas : MonoBehaviour
{
	
	public List<GameObject> targetPrefabs;
	
	public List<Texture2D> textureToAdd;
	public List<UIAtlas> findAtlas;
	public List<UIAtlas> atlasToCombine;
	public List<GameObject> atlasToCombineGO;
	[HideInInspector]
	public List<UISprite> sprites;
	public TextAsset ChageData;

	public void FindSprites()
	{
		sprites = new List<UISprite>();
		
		for(int i = 0; i < targetPrefabs.Count; ++i)	
		{
			UISprite[] _sps = targetPrefabs[i].GetComponentsInChildren<UISprite>(true);
			for(int j = 0 ; j < _sps.Length ; ++j)
			{
				sprites.Add(_sps[j]);
			}
			// The log sits inside the outer loop, so each prefab logs the list gathered so far.
			Debug.Log (string.Join(",",sprites.ConvertAll(sp => sp.spriteName).ToArray()));
		}	
	}

	public void Change(UIAtlas atlas)
	{
		sprites.ForEach(sprite=>sprite.atlas = atlas);
		// After reassignment the list is rebuilt from the prefabs.
		sprites.Clear();
		FindSprites();
	}
	
	public void ClearAll()
	{
		sprites.Clear();
	}
	
}
