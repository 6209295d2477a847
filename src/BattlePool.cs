/*
 * Loads and pools the art a battle needs: character prefabs and their material variants, effect
 * prefabs, the sprite sheets and byte animations inside them, bullet definitions and per-hero
 * BattleData, each read from an asset bundle file on disk. Most loaders here share one pattern.
 * They skip work if the cache already holds the key or AssetRequests marks it in flight. Otherwise
 * they add the key, load the bundle, fill the cache in the callback and remove the key, then poll
 * each frame until the cache has the key or a StackTimer alarms. LoadBattleCharacter chains these
 * loads so a character's prefab, material, effects and bullet data are cached before its callback
 * runs. Battle code then spawns and despawns characters, effects and bullets from the spawn pools
 * created in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using System.IO;
using LitJson;
using System;

/// <summary>
/// Singleton that, once Awake has run, is also the instance behind CharacterFxPool, ByteTexturePool
/// and ByteAnimationPool.
/// </summary>
public class BattlePool : MonoSingleton<BattlePool>, ByteAnimationPoolInterface, ByteTexturePoolInterface
						, CharacterFxPoolInterface
{
	/// <summary>
	/// Used as the ExpireTime of every character and effect prefab pool created here; the bullet
	/// pool does not set it.
	/// </summary>
	private const float PoolTimeLimit = 600000.0f;

	private SpawnPool AssetPool;
	private SpawnPool FxRetainPool;
	private SpawnPool FxPool;
	private SpawnPool BulletPool;
	public BattleBullet BulletPrefab;

	// element에 해달이는 effect
	private Dictionary<BattleCharacterStat.CharacterElement, List<string>> ElementHitPresets
		= new Dictionary<BattleCharacterStat.CharacterElement, List<string>>()
	{
		{ BattleCharacterStat.CharacterElement.Fire, new List<string>(){"ME_hit_red_00"} },
		{ BattleCharacterStat.CharacterElement.Earth, new List<string>(){"ME_earth_hit_00"} },
		{ BattleCharacterStat.CharacterElement.Light, new List<string>(){"hit_light_00"} },
		{ BattleCharacterStat.CharacterElement.Magic, new List<string>(){"hit_dark_00"} },
		{ BattleCharacterStat.CharacterElement.Water, new List<string>(){"ME_ice_hit_00"} },
		{ BattleCharacterStat.CharacterElement.Wind, new List<string>(){"ME_wind_hit_00"} },
		{ BattleCharacterStat.CharacterElement.Void, new List<string>(){"hit_dark_00"} }
	};

	/// <summary>
	/// Maps a debuff name to its hit effect. LoadBattleCharacter caches every entry for each
	/// character it loads, and GetDebuffFxPreset reads it by exact, case-sensitive key.
	/// </summary>
	private Dictionary<string, string> DebuffHitPresets
		= new Dictionary<string, string>()
		{
			{ "Blind", "debuff_eyes_close_00" },
			{ "Paralyze", "debuff_stone_00" }
		};

	// loading중인 asset
	private List<string> AssetRequests = new List<string>();

	// cache
	private Dictionary<string, Material> VariantCache = new Dictionary<string, Material>();
	private Dictionary<string, GameObject> AssetCache = new Dictionary<string, GameObject>();
	/// <summary>
	/// Sprite sheets keyed by ByteTextureStructure.ImageName, filled while effect bundles load and
	/// read back by GetByteTexture.
	/// </summary>
	private Dictionary<string, SpriteSheet> SpriteCache = new Dictionary<string, SpriteSheet>();
	/// <summary>
	/// Decoded animator metadata keyed by AnimatorName, whose frames already hold their resolved
	/// sprites.
	/// </summary>
	private Dictionary<string, AnimatorMetaData> AnimCache = new Dictionary<string, AnimatorMetaData>();

	// Character Bullet
	private Dictionary<int, BattleBulletArtDefCollection> BulletArtCache = new Dictionary<int, BattleBulletArtDefCollection>();
	/// <summary>
	/// Art and design collections keyed by hero id. LoadBattleCharacter adds an entry only when the
	/// id is absent, while RenewBattleData replaces it.
	/// </summary>
	private Dictionary<int, BattleBulletDesignDefCollection> BulletDesignCache = new Dictionary<int, BattleBulletDesignDefCollection>();

	// Battle Data
	private Dictionary<int, BattleData> BattleDataCache = new Dictionary<int, BattleData>();

	#region 성능테스트
	/// <summary>
	/// Per-key timing record in seconds of Time.realtimeSinceStartup. ReadFromDisk covers opening
	/// the bundle file, AssetBundleLoading the async load of its assets, and CreateAssets the work
	/// inside the load callback.
	/// </summary>
	public class OneAssetLoading
	{
		public OneAssetLoading() { }
		public float ReadFromDisk { get; set; }
		public float AssetBundleLoading { get; set; }
		public float CreateAssets { get; set; }
	}
	/// <summary>
	/// An entry is added only on a key's first load, so later loads keep the first disk and bundle
	/// times while CreateAssets is overwritten. FlushLoadingTimeStatistics empties it.
	/// </summary>
	private Dictionary<string, OneAssetLoading> AssetLoadingTime = new Dictionary<string, OneAssetLoading>();
	#endregion

	//Initialization
	private void Awake()
	{
		InitializeSingleton(() =>
		{

			// Registering here lets code that only knows the pool interfaces reach this object; it
			// has to happen before any of those lookups.
			CharacterFxPool.GetInstance = this;
			ByteTexturePool.GetInstance = this;
			ByteAnimationPool.GetInstance = this;

			// Create Pool
			BulletPool = PoolManager.Pools.Create("Bullet");
			// The pools are kept across scene loads, so cached prefabs and preloaded bullets stay
			// available between battles.
			BulletPool.dontDestroyOnLoad = true;

			BulletPrefab.transform.name = BulletPrefab.transform.name.ToLower();
			// The prefab is deactivated before the PrefabPool is built, so pooled bullets start
			// inactive; CreateBattleBullet activates each one before calling Init.
			BulletPrefab.gameObject.SetActive(false);
			var prefabPool = new PrefabPool(BulletPrefab.transform);
			// Twenty bullets are instantiated up front so the first volleys don't allocate.
			prefabPool.preloadAmount = 20;
			BulletPool.CreatePrefabPool(prefabPool);

			FxPool = PoolManager.Pools.Create("Fx");
			FxPool.dontDestroyOnLoad = true;

			AssetPool = PoolManager.Pools.Create("Asset");
			AssetPool.dontDestroyOnLoad = true;
		});
	}

	public delegate void CharacterLoadCallBack(GameObject asset);
	public void LoadForCharacter(BattleData data, CharacterLoadCallBack callBack)
	{
		// Characters always get a new instance from this overload; the callback receives it, or
		// null if no prefab pool appeared in time.
		StartCoroutine(LoadBattleCharacter(data, true, callBack));
	}

	private IEnumerator LoadBattleCharacter(BattleData data, bool create, CharacterLoadCallBack callBack)
	{
		BattleCharacterInfo info = data.Info;

		var baseName = info.Asset.Base.ToLower();
		var variantName = info.Asset.Varient.ToLower();
		// Only used in the error message. For example, base "Knight" and variant "Red" give alias
		// "knight_red" and variant path "knight/red".
		var alias = string.Format("{0}_{1}", baseName, variantName);
		var variantPath = string.Format("{0}/{1}", baseName, variantName);

		Material templateMat = null;
		//Loading Material
		if (!string.IsNullOrEmpty(variantName) && AssetRequests.Find(req => req == variantName) == null)
		{
			AssetRequests.Add(variantName);

			if (!VariantCache.ContainsKey(variantName))
			{
				// Loads the material from "Characters/Textures/{base}/{variant}". The callback
				// re-finds the shader by name so the material uses the shader available at
				// runtime, then caches it once per variant name.
				yield return StartCoroutine(LoadAssetBundle<Material>(string.Format(
					"Characters/Textures/{0}", variantPath),
					(loaded, readFromDisk, loadingAB) =>
					{
						if(!AssetLoadingTime.ContainsKey(variantName))
						{
							AssetLoadingTime.Add(variantName, new OneAssetLoading { ReadFromDisk = readFromDisk, AssetBundleLoading = loadingAB });
						}

						OneAssetLoading time = AssetLoadingTime[variantName];
						time.CreateAssets = Time.realtimeSinceStartup;
						if (!VariantCache.ContainsKey(variantName) && loaded is Material)
						{
							Material mat = loaded as Material;
							mat.shader = Shader.Find(mat.shader.name);
							VariantCache.Add(variantName, mat);
						}

						AssetRequests.Remove(variantName);
						time.CreateAssets = Time.realtimeSinceStartup - time.CreateAssets;
					}));
			}
		}

		//Wait for dependencies that wait variant/ base.
		{
			StackTimer st = new StackTimer(3.0f);
			// Polls one frame at a time until the variant material is cached, either by this load
			// or by another coroutine's, or until the timer alarms. After a timeout templateMat
			// stays null and the character keeps its default material.
			while (!VariantCache.ContainsKey(variantName) && !st.IsAlarmed)
			{
				yield return null;
			}
		}
		bool ret = VariantCache.TryGetValue(variantName, out templateMat);

		Material matInst = null;
		if (templateMat != null)
		{
			// Each character gets its own copy of the cached material, so swapping it onto one
			// instance leaves the template untouched.
			matInst = Material.Instantiate(templateMat) as Material;
		}

		GameObject instGO = null;


		GameObject templateGO = null;
		// The base prefab is loaded only if no prefab pool exists for it yet and no other
		// coroutine is loading it.
		if (!AssetPool.prefabPools.ContainsKey(baseName) &&
			AssetRequests.Find(req => req == baseName) == null)
		{
			AssetRequests.Add(baseName);

			yield return StartCoroutine(LoadAssetBundle<GameObject>(
				string.Format("Characters/Animation/{0}", baseName),
				(loaded, readFromDisk, loadingAB) =>
				{
					if (!AssetLoadingTime.ContainsKey(baseName))
					{
						AssetLoadingTime.Add(baseName, new OneAssetLoading { ReadFromDisk = readFromDisk, AssetBundleLoading = loadingAB });
					}

					// templateGO is only set in the coroutine that performed the load, so the
					// character effects below are cached on a base prefab's first load only.
					templateGO = loaded as GameObject;

					OneAssetLoading time = AssetLoadingTime[baseName];
					time.CreateAssets = Time.realtimeSinceStartup;

					GameObject template = loaded as GameObject;

					if (template != null)
					{
						// The wait loop and CreateAssetFromPool look the pool up by baseName, so
						// the template is renamed before its pool is created.
						template.name = baseName;
						PrefabPool prefabPool = new PrefabPool(template.transform);
						prefabPool.ExpireTime = PoolTimeLimit;
						AssetPool.CreatePrefabPool(prefabPool);
					}

					AssetRequests.Remove(baseName);
					time.CreateAssets = Time.realtimeSinceStartup - time.CreateAssets;
				}));
		}

		//Wait for dependencies that wait variant/ base.
		{
			StackTimer st = new StackTimer(3.0f);
			// Same one-frame polling as for the material, this time until a prefab pool keyed by
			// baseName exists or the timer alarms.
			while (!AssetPool.prefabPools.ContainsKey(baseName) && !st.IsAlarmed)
			{
				yield return null;
			}
		}
		///////////////////////////////////////////////////////////////////////
		// Create character and assign texture 
		if(create)
			instGO = CreateAssetFromPool(baseName, matInst);

		///////////////////////////////////////////////////////////////////////
		if (create && instGO == null)
			Debug.LogErrorFormat("Not Found {0}", alias);
        // Places the new instance at local x = 3000 before the caller receives it.
        if(instGO != null)
            instGO.transform.localPosition = new Vector3(3000, 0, 0);

		/// 글로벌 로드 effect
		if(templateGO != null)
		{
			// The "key" child carries a CharacterFx whose byte asset lists effect names per state.
			// Each name is cached in turn, waiting for one before starting the next.
			CharacterFx fx = templateGO.transform.Find("key").GetComponent<CharacterFx>();
			if (fx != null && fx.Asset != null)
			{
				CharacterFxData fxData = null;
				try
				{
					// A parse failure is logged and leaves fxData null, so this character's state
					// effects are skipped instead of aborting the coroutine.
					fxData = CharacterFxData.Load(fx.Asset.bytes);
				}
				catch (Exception e)
				{
					Debug.LogErrorFormat("there was an exception {0}", e.Message);
				}

				if (fxData != null)
				{
					for (int iState = 0; iState < fxData.States.Count; ++iState)
					{
						CharacterFxState state = fxData.States[iState];
						for (int iItem = 0; iItem < state.Items.Count; ++iItem)
						{
							CharacterFxDataItem item = state.Items[iItem];
							yield return StartCoroutine(CacheCharacterFx(item.Name));
						}
					}
				}
			}
		}

		// 스킬 이펙트 로드
		if (!BulletArtCache.ContainsKey(info.Id))
		{
			if (data.Art != null)
			{
				// The art collection is stored only on first sight of the id; later loads of the
				// same id keep the stored one.
				BulletArtCache.Add(info.Id, data.Art);
			}
		}
		// hit, critical bullet 이펙트 캐쉬
		if (data.Art != null && data.Art.Items != null)
		{
			// Prefabs named by the art items, hits, criticals and buffs are cached one after
			// another, so bullets can later spawn them from FxPool without loading.
			foreach (var kvp in data.Art.Items)
			{
				var art = kvp.Value;
				if (!string.IsNullOrEmpty(art.Prefab))
				{
					yield return StartCoroutine(CacheCharacterFx(kvp.Value.Prefab));
				}
			}
		}

		if (data.Art != null && data.Art.Hits != null)
		{
			foreach (var kvp in data.Art.Hits)
			{
				var art = kvp.Value;
				if (!string.IsNullOrEmpty(art.Prefab))
				{
					yield return StartCoroutine(CacheCharacterFx(kvp.Value.Prefab));
				}
			}
		}

		if (data.Art != null && data.Art.Criticals != null)
		{
			foreach (var kvp in data.Art.Criticals)
			{
				var art = kvp.Value;
				if (!string.IsNullOrEmpty(art.Prefab))
				{
					yield return StartCoroutine(CacheCharacterFx(kvp.Value.Prefab));
				}
			}
		}

		if (data.Art != null && data.Art.Buffs != null)
		{
			foreach (var kvp in data.Art.Buffs)
			{
				var art = kvp.Value;
				if (!string.IsNullOrEmpty(art.Prefab))
				{
					yield return StartCoroutine(CacheCharacterFx(kvp.Value.Prefab));
				}
			}
		}

		// design 로드
		if (!BulletDesignCache.ContainsKey(info.Id))
		{
			if (data.Design != null)
			{
				BulletDesignCache.Add(info.Id, data.Design);
			}
		}
		// element에 해달이는 effect를 로드
		yield return StartCoroutine(LoadElementFxPreset(
            IOCharacterBaseInfo.GetInstance.GetElement(info.Id.ToString())
		));

		// debuff에 헤달이는 effect를 로드 
		foreach (var key in DebuffHitPresets.Keys)
		{
			yield return StartCoroutine(LoadDebuffFxPreset(key));
		}

		// When create is false, instGO is null and the callback only signals that caching has
		// finished.
		if (callBack != null)
			callBack(instGO);
	}

	/// <summary>
	/// element 해당 effect를 로드
	/// </summary>
	/// <param name="element"></param>
	/// <returns></returns>
	private IEnumerator LoadElementFxPreset(string element)
	{
		// Enum.Parse throws if the string is not an exact CharacterElement name, which stops this
		// coroutine and the character load that is waiting on it.
		var ce = (BattleCharacterStat.CharacterElement)System.Enum.Parse(typeof(BattleCharacterStat.CharacterElement), element);

		List<string> effs = null;
		if (ElementHitPresets.TryGetValue(ce, out effs))
		{
			for (int i = 0; i < effs.Count; ++i)
				yield return StartCoroutine(CacheCharacterFx(effs[i]));
		}
		effs = null;
	}

	/// <summary>
	/// critical 썼을때 원소에 해달이는 effect를 찾음
	/// </summary>
	/// <param name="element"></param>
	/// <param name="isCritical"></param>
	/// <returns></returns>
	public string GetElementFxPreset(BattleCharacterStat.CharacterElement element, bool isCritical)
	{
		Dictionary<BattleCharacterStat.CharacterElement, List<string>> elements = ElementHitPresets;
		List<string> effs = null;

		if (elements.TryGetValue(element, out effs))
		{
			// The integer overload of Random.Range excludes its upper bound, so Range(0, 1) is
			// always 0. With one name per element, this always returns that name.
			return effs[UnityEngine.Random.Range(0, effs.Count)];
		}
		else if (isCritical)
		{
			// fallback to non critical
			elements = ElementHitPresets;
			if (elements.TryGetValue(element, out effs))
			{
				return effs[UnityEngine.Random.Range(0, effs.Count)];
			}
		}
		// Elements without a preset get an empty string rather than null.
		return string.Empty;
	}

	/// <summary>
	/// debuff에 헤달이는 effect를 로드 
	/// </summary>
	/// <param name="debuff"></param>
	/// <returns></returns>
	private IEnumerator LoadDebuffFxPreset(string debuff)
	{
		string effs = null;

		// Unknown debuff names load nothing.
		if (DebuffHitPresets.TryGetValue(debuff, out effs))
		{
			yield return StartCoroutine(CacheCharacterFx(effs));
		}
	}

	public string GetDebuffFxPreset(string debuff)
	{
		var debuffs = DebuffHitPresets;
		string effs = null;

		if (DebuffHitPresets.TryGetValue(debuff, out effs))
		{
			return effs;
		}
		// Returns the effect name for a known debuff, otherwise an empty string.
		return string.Empty;
	}
	
	#region Case by Case

	public void LoadForCharacter(int heroId, CharacterLoadCallBack callBack)
	{
		// Same as the BattleData overload, but first loads that hero's BattleData from its bundle.
		StartCoroutine(LoadBattleCharacter(heroId, true, callBack));
	}

	public void CacheForCharacter(int heroId, CharacterLoadCallBack callBack)
	{
		// Passes create = false, so assets and effects are cached but no instance is spawned and
		// the callback receives null.
		StartCoroutine(LoadBattleCharacter(heroId, false, callBack));
	}

	/// <summary>
	/// Loads BattleData first, then starts the character load without waiting for it; the callback
	/// comes later from that inner coroutine, or at once with null when there is no BattleData.
	/// </summary>
	private IEnumerator LoadBattleCharacter(int heroId, bool create, CharacterLoadCallBack callBack)
	{
		yield return StartCoroutine(LoadBattleData(heroId, null));

		var data = GetBattleData(heroId);
		if (data == null)
		{
			if (callBack != null)
				callBack(null);
			yield break;
		}
		StartCoroutine(LoadBattleCharacter(data, create, callBack));
	}

	#endregion

	/// <summary>
	/// Asset Pool에서 생성
	/// </summary>
	/// <param name="name"></param>
	/// <param name="matInst"></param>
	/// <returns></returns>
	public GameObject CreateAssetFromPool(string name, Material matInst)
	{
		if(AssetPool.prefabPools.ContainsKey(name))
		{
			PrefabPool prefabPool = null;
			if(AssetPool.prefabPools.TryGetValue(name, out prefabPool))
			{
				// Spawns a pooled copy of the template; the template itself never enters the scene
				// through this path.
				Transform prefab = AssetPool.Spawn(prefabPool.prefab);

				Transform key = prefab.Find("key");
				if (key != null)
				{
					var bone = key.GetComponent<SmoothMoves.BoneAnimation>();
					if (bone != null && matInst != null)
					{
						var render = bone.GetComponent<Renderer>();
						// The original materials are restored before swapping, so an instance that
						// is reused from the pool does not keep the previous character's material.
						bone.RestoreOriginalMaterials();
						bone.SwapMaterial(render.sharedMaterial, matInst);
					}
				}
				return prefab.gameObject;
			}
			// Both null returns mean no prefab pool exists under this name, for example when the
			// base load failed or timed out.
			return null;
		}
		return null;
	}

	/// <summary>
	/// Destroy from asset pool
	/// </summary>
	/// <param name="go"></param>
	public void DestroyAssetFromPool(GameObject go)
	{
		// After despawning, the object is re-parented under the pool, because callers may have
		// moved it elsewhere in the hierarchy.
		AssetPool.Despawn(go.transform);
		go.transform.SetParent(AssetPool.transform);
	}
	#region Load Logic
	/// <summary>
	/// assetbundle 로드
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="path"></param>
	/// <param name="callBack"></param>
	/// <returns></returns>
	private delegate void AssetBundleLoadCallBack(UnityEngine.Object loaded, float readFromDisk, float loadAsset);
	/// <summary>
	/// Opens the bundle synchronously from its load path, loads all of its assets asynchronously,
	/// and passes only the first asset to the callback together with the two timings.
	/// </summary>
	private IEnumerator LoadAssetBundle<T>(string path, AssetBundleLoadCallBack callBack)
        where T : UnityEngine.Object
	{
		float createTime = Time.realtimeSinceStartup;
		string fullPath = AssetBundleManager.GetAssetBundleLoadPath(path);
		AssetBundle bundle = null;
		if (File.Exists(fullPath))
		{
			bundle = AssetBundle.CreateFromFile(fullPath);
		}
		else
		{
			// A missing file still triggers the callback, with a null asset and zero timings, so
			// the caller's in-flight key is removed.
			if (callBack != null)
				callBack(null, 0, 0);
			Debug.LogErrorFormat("Assetbundle {0} does not exist", fullPath);
			yield break;
		}
		float readFromDisk = Time.realtimeSinceStartup - createTime;

		//load timer
		createTime = Time.realtimeSinceStartup;
		AssetBundleRequest req = bundle.LoadAllAssetsAsync();
		yield return req;
		float loadAsset = Time.realtimeSinceStartup - createTime;
		//
		if (callBack != null)
			callBack(req.allAssets[0], readFromDisk, loadAsset);
		// Unload(false) releases the bundle but keeps the assets already loaded from it, which the
		// caches still reference.
		bundle.Unload(false);
	}
	#endregion

	#region Character FX
	// ICharacterFxPool
	// pool spawn using name
	public CharacterFxInst GetCharacterFx(string _name)
	{
		if (string.IsNullOrEmpty(_name))
		{
			Debug.LogWarningFormat("GetCharacterFx: _name is null");
			return null;
		}

		// Pool keys are stored lowercased by CacheCharacterFx, so lookups must lowercase too.
		string fxName = _name.ToLower();
		if (FxPool.prefabPools.ContainsKey(fxName))
		{
			PrefabPool prefabPool = null;
			if (FxPool.prefabPools.TryGetValue(fxName, out prefabPool))
			{
				Transform prefab = FxPool.Spawn(prefabPool.prefab);
				// Effect templates are pooled inactive, so each spawned effect is activated here.
				prefab.gameObject.SetActive(true);
				return prefab.GetComponent<CharacterFxInst>();
			}
		}
		else
		{
			Debug.LogFormat("FxPool.prefabPools doesn't have {0}", fxName);
		}
		return null;
	}

	public CharacterFxInst GetCharacterFx(string name, BattleCharacter target)
	{
		var ret = GetCharacterFx(name);
		if(ret == null)
		{
			Debug.LogWarningFormat("{0} characterfx does not exist", name);
			return ret;
		}
		// Init runs before the effect is attached to RenderOrderManager, and attaching only
		// happens when that manager exists and is active.
		ret.Init();

		if (RenderOrderManager.GetInstance != null &&
            RenderOrderManager.GetInstance.gameObject.activeInHierarchy)
		{
			RenderOrderManager.GetInstance.Attach(
				ret,
				target);
		}
		return ret;
	}

	public void DestroyCharacterFx(CharacterFxInst inst)
	{
		// The effect is detached from render ordering before it goes back to the pool.
		if (RenderOrderManager.GetInstance != null)
			RenderOrderManager.GetInstance.Dettach(inst);

		FxPool.Despawn(inst.transform);
		inst.transform.SetParent(FxPool.transform);
	}

	public void CleanUp()
	{
		PoolManager.Pools.CleanUp();
	}

	public delegate void FXLoadCallBack();
	public void LoadUIFx(string _fxName, FXLoadCallBack callBack = null)
	{
		StartCoroutine(cacheUIFx(_fxName, callBack));
	}

	IEnumerator cacheUIFx(string _fxName, FXLoadCallBack callBack)
	{
		yield return StartCoroutine(CacheCharacterFx(_fxName));
		if (callBack != null)
			callBack();
	}

	private IEnumerator CacheCharacterFx(string _fxName)
	{
		// Effect names are lowercased for both the pool key and the bundle path.
		string fxName = _fxName.ToLower();
		if (!FxPool.prefabPools.ContainsKey(fxName) &&
			AssetRequests.Find(req => req == fxName) == null)
		{
			AssetRequests.Add(fxName);

			string assetPath = string.Empty;
			// The prefix picks the folder. "ME_hit_red_00" becomes
			// "Characters/MeshEffect/me_hit_red_00", while "hit_light_00" becomes
			// "Characters/Fx/hit_light_00/hit_light_00".
			if(fxName.StartsWith("me_"))
			{
				assetPath = string.Format("Characters/MeshEffect/{0}", fxName);
			}
			else
			{
				assetPath = string.Format("Characters/Fx/{0}/{1}", fxName, fxName);
			}


			yield return StartCoroutine(LoadAssetBundle<GameObject>(
				assetPath,
                (loaded, readFromDisk, loadingAB) =>
                {
					if (!AssetLoadingTime.ContainsKey(fxName))
					{
						AssetLoadingTime.Add(fxName, new OneAssetLoading { ReadFromDisk = readFromDisk, AssetBundleLoading = loadingAB });
					}
					
					OneAssetLoading time = AssetLoadingTime[fxName];
					time.CreateAssets = Time.realtimeSinceStartup;
					if (loaded != null)
					{
						Transform ani = (loaded as GameObject).transform.Find("SpriteAnimation");
						if (ani != null)
						{
							ByteAnimationLoader loader = ani.GetComponent<ByteAnimationLoader>();
							if (loader != null && loader.ByteTextures != null)
							{
								// Sprite sheets are cached before the animation, because
								// CacheByteAnimation resolves each frame's sprite through
								// GetByteTexture.
								for (int i = 0; i < loader.ByteTextures.Length; ++i)
								{
									ByteTextureStructure data = loader.ByteTextures[i];
									CacheByteTexture(data.ImageName, data.ByteTexture, data.ByteTextureMetaData);
								}
								CacheByteAnimation(ref loader);
								// destroy
								loader.MetaData = null;
								// After caching, the loader's raw data is cleared; its AnimatorTag
								// still points to the cached metadata.
								loader.ByteTextures = null;
							}
						}

						if (!FxPool.prefabPools.ContainsKey(fxName))
						{
							loaded.name = fxName;
							GameObject template = loaded as GameObject;
							template.name = template.name.ToLower();
							// Deactivated so pooled copies start hidden until GetCharacterFx
							// activates them.
							template.SetActive(false);

							PrefabPool prefabPool = new PrefabPool(template.transform);
							prefabPool.ExpireTime = PoolTimeLimit;
							FxPool.CreatePrefabPool(prefabPool);
						}
					}
                    else
					{
						Debug.LogErrorFormat("no fx {0}", _fxName);
					}
					AssetRequests.Remove(fxName);
					time.CreateAssets = Time.realtimeSinceStartup - time.CreateAssets;
				}));
		}
		// Runs even when this call did not start a load, so callers wait for another coroutine's
		// in-flight load of the same effect or for the timer.
		StackTimer st = new StackTimer(3.0f);
		while(!FxPool.prefabPools.ContainsKey(fxName) && !st.IsAlarmed)
		{
			yield return null;
		}
	}
	#endregion

	#region ByteTexture
	// texturepool
	private void CacheByteTexture(string key, TextAsset texture, TextAsset metaData)
	{
		// Each image name is cached at most once. If SpriteSheet.Create throws, the error is
		// logged and nothing is cached, so later lookups for that name return null.
		if (!SpriteCache.ContainsKey(key))
		{
			try
			{
				SpriteCache.Add(key, SpriteSheet.Create(texture, metaData));
			}
			catch (System.Exception)
			{
				Debug.LogErrorFormat("{0} has no bytetexture data", key);
			}
		}
	}

	public Sprite GetByteTexture(ByteTextureLoader loader, int idx)
	{
		return GetByteTexture(loader.ImageName, idx);
	}

	public Sprite GetByteTexture(string imageName, int idx)
	{
		SpriteSheet sheet = null;
		if (SpriteCache.TryGetValue(imageName, out sheet))
			return sheet.get(idx);
		return null;
	}

	// byteanimation
	private void CacheByteAnimation(ref ByteAnimationLoader loader)
	{
		// Only loaders without a tag are decoded. Setting AnimatorTag here is what lets
		// GetAnimationData find the metadata later.
		if (string.IsNullOrEmpty(loader.AnimatorTag))
		{
			AnimatorMetaData metaData = JsonMapper.ToObject<AnimatorMetaData>(loader.MetaData.text);
			loader.AnimatorTag = metaData.AnimatorName;
			// Metadata shared by several effects under one AnimatorName is decoded once. Frames
			// naming an uncached image receive a null sprite.
			if (!AnimCache.ContainsKey(metaData.AnimatorName))
			{
				for (int i = 0; i < metaData.Clips.Count; ++i)
				{
					ClipMetaData clip = metaData.Clips[i];
					for (int j = 0; j < clip.Bindings.Count; ++j)
					{
						BindingMetaData binding = clip.Bindings[j];
						for (int k = 0; k < binding.Frames.Count; ++k)
						{
							ByteTextureAnimationKeyMetaData key = binding.Frames[k];
							Sprite sprite = GetByteTexture(key.SpriteName, key.Idx);
							key.SetSprite(sprite);
						}
					}
				}
				AnimCache.Add(metaData.AnimatorName, metaData);
			}
		}
	}

	public AnimatorMetaData GetAnimationData(ByteAnimationLoader loader)
	{
		AnimatorMetaData ret = null;
		// Looks up by the tag that CacheByteAnimation set; returns null if the animation was never
		// cached.
		if (AnimCache.TryGetValue(loader.AnimatorTag, out ret))
			return ret;

		return null;
	}

	#endregion

	#region Character Bullet
	public void CreateBattleBullet(BattleCharacter caster, BattleCharacterEventData e, BattleCharacterSkillInst skill, int startFrame)
	{
		// An event missing a source query, a destination query or a bullet name spawns nothing.
		if(
			string.IsNullOrEmpty(e.SrcQuery) ||
			string.IsNullOrEmpty(e.DstQuery) ||
			string.IsNullOrEmpty(e.Bullet))
		{
			return;
		}

		BattleTargetQueryResults src = MonoSingletonBreakable<BattleTargetQueryDB>.GetInstance.Query(
			caster, 
			e.SrcQuery, 
			e.SrcQueryParam);

		BattleTargetQueryResults dst = null;
		// The destination query "same" reuses the source results instead of querying again.
		if(e.DstQuery == "same")
		{
			dst = src;
		}
		else
		{
			dst = MonoSingletonBreakable<BattleTargetQueryDB>.GetInstance.Query(
				caster,
				e.DstQuery, 
				e.DstQueryParam);
		}

		// One bullet is spawned per destination item, and source and destination are paired by
		// index i.
		for(int i = 0; i < dst.Items.Count; ++i)
		{
			Transform inst = BulletPool.Spawn(BulletPrefab.transform);
			BattleBullet bullet = inst.gameObject.GetComponent<BattleBullet>();
			bullet.Caster = caster;
			bullet.SrcTarget = src.Get(i);
			bullet.DstTarget = dst.Get(i);
			bullet.StartFrame = startFrame;

			// 궁극기 검은 해골
			if (skill != null && skill.Data.SkillType == BattleCharacterSM.State.UltimateSkill && bullet.DstTarget.Character != null)
			{
				// Only for ultimate skills aimed at a character: starts the black-out effect on
				// that target.
				MonoSingleton<RenderOrderManager>.GetInstance.OnStartBlackOut(bullet.DstTarget.Character);
			}

            BattleBulletArtDef artiDef = GetBulletArtDef(caster.Id, e.Bullet);
            BattleBulletDesignDef designDef = GetBulletDesignDef(caster.Id, e.Bullet);

			// The bullet is activated before Init, so Init runs on an active object.
			inst.gameObject.SetActive(true);
            bullet.Init(caster, e.Bullet, artiDef, designDef, skill);
		}
	}

	public void DestroyBattleBullet(BattleBullet inst)
	{
		inst.ReleaseResource();
		// Only active bullets are despawned; the object is deactivated either way.
		if(inst.gameObject.activeSelf)
		{
			BulletPool.Despawn(inst.transform);
			inst.transform.SetParent(BulletPool.transform);
		}
		inst.gameObject.SetActive(false);
	}

	public void ClearBattleBullet()
	{
		// dead
		for(int i = 0; i < BulletPool.Count; ++i)
		{
			// Each bullet still in the pool gets OnDead before DespawnAll returns them all.
			BulletPool[i].GetComponent<BattleBulletLife>().OnDead();
		}
		// despawn
		BulletPool.DespawnAll();
	}
    
	/// <summary>
	/// Builds a quad centred on the origin in the XY plane. Width 2 and height 1 give corners
	/// (-1,-0.5), (-1,0.5), (1,-0.5) and (1,0.5), with UVs mapping the corners to 0 and 1.
	/// </summary>
	public Mesh CreateQuad(float width, float height)
	{
		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[4];
		float halfHeight = height * 0.5f;
		float halfWidth = width * 0.5f;

		vertices[0] = new Vector3(-halfWidth, -halfHeight, 0);
		vertices[1] = new Vector3(-halfWidth, halfHeight, 0);
		vertices[2] = new Vector3(halfWidth, -halfHeight, 0);
		vertices[3] = new Vector3(halfWidth, halfHeight, 0);

		Vector2[] uv = new Vector2[vertices.Length];
		uv[0] = new Vector2(0f, 0f);
		uv[1] = new Vector2(0f, 1f);
		uv[2] = new Vector2(1f, 0f);
		uv[3] = new Vector2(1f, 1f);

		// Two triangles, (0,1,2) and (3,2,1), share the diagonal between vertices 1 and 2.
		int[] tri = new int[6] {0, 1, 2, 3, 2, 1};

		Vector3[] normals = new Vector3[vertices.Length];
        for (int i = 0; i < normals.Length; ++i)
		    normals[i] = Vector3.forward;
		
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = tri;
		mesh.normals = normals;

		return mesh;
	}

	private BattleBulletArtDef GetBulletArtDef(int id, string name)
	{
		BattleBulletArtDef artDef = null;
		BattleBulletArtDefCollection col = null;
		if(BulletArtCache.TryGetValue(id, out col))
		{
			// Both a missing collection and a missing name are logged as errors, and the result is
			// null.
			if(col.Items == null || !col.Items.TryGetValue(name, out artDef))
			{
				Debug.LogErrorFormat("No art bullet def {0} {1}", id, name);
			}
		}
		else
		{
			Debug.LogErrorFormat("No art collection {0}", id);
		}
		return artDef;
	}

	public BattleBulletArtHitDef GetBulletArtHitDef(int id, string name)
	{
		BattleBulletArtHitDef artDef = null;
		BattleBulletArtDefCollection col = null;
		if (BulletArtCache.TryGetValue(id, out col))
		{
			// A hit name missing from the collection returns null without a log; only a missing
			// collection is logged.
			if (col.Hits != null && !col.Hits.TryGetValue(name, out artDef))
			{
			}
		}
		else
		{
			Debug.LogErrorFormat("No art collection {0}", id);
		}
		return artDef;
	}

	public BattleBulletArtHitDef GetBulletArtCriticalDef(int id, string name)
	{
		BattleBulletArtHitDef artDef = null;
		BattleBulletArtDefCollection col = null;
		if (BulletArtCache.TryGetValue(id, out col))
		{
			if (col.Criticals == null || !col.Criticals.TryGetValue(name, out artDef))
			{
				// When criticals are absent or lack the name, the matching hit definition is used
				// instead.
				return GetBulletArtHitDef(id, name);
			}
		}
		else
		{
			Debug.LogErrorFormat("No art collection {0}", id);
		}
		return artDef;
	}

	public BattleBulletArtBuffDef GetBulletArtBuffDef(int id, string name)
	{
		BattleBulletArtBuffDef artDef = null;
		BattleBulletArtDefCollection col = null;
		if (BulletArtCache.TryGetValue(id, out col))
		{
			if (col.Buffs == null || !col.Buffs.TryGetValue(name, out artDef))
			{
				// A missing buff definition is logged as information only, since bullets may have
				// no buff art.
				Debug.LogFormat("No art bullet buff def {0} {1}", id, name);
			}
		}
		else
		{
			Debug.LogErrorFormat("No art collection {0}", id);
		}
		return artDef;
	}

	private BattleBulletDesignDef GetBulletDesignDef(int id, string name)
	{
		BattleBulletDesignDef designDef = null;
		BattleBulletDesignDefCollection col = GetDesignDefCollection(id);
		// GetDesignDefCollection returns null when the id has no design collection.
		if (col == null || !col.Items.TryGetValue(name, out designDef))
		{
			Debug.LogErrorFormat("No design bullet def {0} {1}", id, name);
		}
		return designDef;
	}

	public BattleBulletDesignDefCollection GetDesignDefCollection(int id)
	{
		BattleBulletDesignDefCollection col = null;
		if (!BulletDesignCache.TryGetValue(id, out col))
		{
			Debug.LogErrorFormat("No design collection def {0}", id);
		}
		return col;
	}
	#endregion

	#region Resource Loading
	// resource load
	public IEnumerator LoadBattleData(int id, BaseBattleDataLoader.LoadBattleDataCallback callback)
	{
		string key = id.ToString();
		// The hero id as a string is the in-flight key in AssetRequests.
		if (!BattleDataCache.ContainsKey(id) && AssetRequests.Find(req => req == key) == null)
		{
			AssetRequests.Add(key);

			yield return StartCoroutine(LoadAssetBundle<GameObject>(
				string.Format("Battle/{0}", id),
				(loaded, readFromDisk, loadingAB) =>
				{
					if (!AssetLoadingTime.ContainsKey(key))
					{
						AssetLoadingTime.Add(key, new OneAssetLoading { ReadFromDisk = readFromDisk, AssetBundleLoading = loadingAB });
					}

					OneAssetLoading time = AssetLoadingTime[key];
					time.CreateAssets = Time.realtimeSinceStartup;

					// The bundle's first asset must be a GameObject with a BattleData component.
					// Load runs on it before it is cached, and only the first result per id is
					// kept.
					BattleData data = loaded != null ? (loaded as GameObject).GetComponent<BattleData>() : null;
					if (data != null)
						data.Load();
					if (data != null && !BattleDataCache.ContainsKey(id))
					{
						BattleDataCache.Add(id, data);
					}

					AssetRequests.Remove(key);
					time.CreateAssets = Time.realtimeSinceStartup - time.CreateAssets;
				}));
		}

		// The callback runs with the id even after a timeout, so callers must check GetBattleData
		// for null.
		StackTimer st = new StackTimer(3.0f);
		while (!BattleDataCache.ContainsKey(id) && !st.IsAlarmed)
		{
			yield return null;
		}

		if (callback != null)
			callback(id);
	}

	public BattleData GetBattleData(int id)
	{
		BattleData data = null;
		// Missing ids are logged as errors and return null.
		if (!BattleDataCache.TryGetValue(id, out data))
		{
			Debug.LogErrorFormat("No BattleData {0}", id);
		}
        return data;
	}

	public void FlushLoadingTimeStatistics()
	{
		// Formats one line per key with its three timings, bracketed by start and end markers.
		var builder = new System.Text.StringBuilder();
		builder.AppendFormat("{0}\n", "LoadingTimeStatistics");
		var list = System.Linq.Enumerable.ToList(AssetLoadingTime);
		for(int i = 0; i < list.Count; ++i)
		{
			var p = list[i];
			builder.AppendFormat("{0} = disk {1} ab: {2} cr: {3}\n",
				p.Key,
				p.Value.ReadFromDisk,
				p.Value.AssetBundleLoading,
				p.Value.CreateAssets
				);

			if (i > 0 && (i % 5) == 0)
			{
				builder = new System.Text.StringBuilder();
			}
		}
		builder.AppendFormat("{0}", "EndOfLoadingTimeStatistics");
		// Clearing lets the next measurement start empty.
		AssetLoadingTime.Clear();
	}

	public void RenewBattleData(BattleData data)
	{
		// Remove followed by Add replaces an entry whether or not it existed.
		BattleDataCache.Remove(data.Info.Id);
		BattleDataCache.Add(data.Info.Id, data);

		BulletArtCache.Remove(data.Info.Id);
		BulletArtCache.Add(data.Info.Id, data.Art);

		if (data.Art.Items != null)
		{
			foreach (var kvp in data.Art.Items)
			{
				var art = kvp.Value;
				if (!string.IsNullOrEmpty(art.Prefab))
				{
					// Effect caching is started here without waiting, so these prefabs may still
					// be loading when this method returns.
					StartCoroutine(CacheCharacterFx(kvp.Value.Prefab));
				}
			}
		}

		if (data.Art.Hits != null)
		{
			foreach (var kvp in data.Art.Hits)
			{
				var art = kvp.Value;
				if (!string.IsNullOrEmpty(art.Prefab))
				{
					StartCoroutine(CacheCharacterFx(kvp.Value.Prefab));
				}
			}
		}

		if (data.Art.Criticals != null)
		{
			foreach (var kvp in data.Art.Criticals)
			{
				var art = kvp.Value;
				if (!string.IsNullOrEmpty(art.Prefab))
				{
					StartCoroutine(CacheCharacterFx(kvp.Value.Prefab));
				}
			}
		}

		if (data.Art.Buffs != null)
		{
			foreach (var kvp in data.Art.Buffs)
			{
				var art = kvp.Value;
				if (!string.IsNullOrEmpty(art.Prefab))
				{
					StartCoroutine(CacheCharacterFx(kvp.Value.Prefab));
				}
			}
		}

		BulletDesignCache.Remove(data.Info.Id);
		BulletDesignCache.Add(data.Info.Id, data.Design);

		// Both teams are told about the new data after the caches have been replaced.
		MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam.RenewBattleData(data);
		MonoSingletonBreakable<BattleManager>.GetInstance.EnemyTeam.RenewBattleData(data);
	}
	#endregion
}
