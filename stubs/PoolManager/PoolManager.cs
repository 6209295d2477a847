// Stand-in for PathologicalGames PoolManager: named SpawnPools (each a component on its own "<name>Pool" object)
// holding PrefabPools keyed by prefab name. Spawn reuses a despawned copy or instantiates one, and activates it
// under the pool; Despawn deactivates it and parks it under the pool for reuse.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    /// <summary>
    /// A static dictionary maps each pool name to its SpawnPool, and CleanUp drops entries whose
    /// pool object has been destroyed. Each SpawnPool lists the copies it has out now, and Count
    /// and the indexer walk only those. Each PrefabPool lists every copy it has made alongside the
    /// idle ones. Take hands out the idle copy parked earliest before instantiating another, named
    /// with a number one above the copies on its list, so the third gets "Enemy003" from a prefab
    /// named Enemy.
    /// </summary>
    public static class PoolManager
    {
        static readonly SpawnPoolsDict pools = new SpawnPoolsDict();

        public static SpawnPoolsDict Pools { get { return pools; } }
    }

    public class SpawnPoolsDict
    {
        readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

        public SpawnPool Create(string poolName)
        {
            var go = new GameObject(poolName + "Pool");
            var pool = go.AddComponent<SpawnPool>();
            pool.poolName = poolName;
            pools[poolName] = pool;
            return pool;
        }

        // forgets destroyed pools and destroys the idle (despawned) copies kept by the others
        public void CleanUp()
        {
            var names = new List<string>(pools.Keys);
            foreach (string name in names)
            {
                if (pools[name] == null) pools.Remove(name);
                else pools[name].CullDespawned();
            }
        }
    }

    public class SpawnPool : MonoBehaviour
    {
        public string poolName = "";
        public Dictionary<string, PrefabPool> prefabPools = new Dictionary<string, PrefabPool>();
        readonly List<Transform> spawned = new List<Transform>();
        bool keep;

        public bool dontDestroyOnLoad
        {
            get { return keep; }
            set
            {
                keep = value;
                if (value) DontDestroyOnLoad(gameObject);
            }
        }

        public int Count { get { return spawned.Count; } }

        public Transform this[int index] { get { return spawned[index]; } }

        public void CreatePrefabPool(PrefabPool prefabPool)
        {
            if (prefabPool.prefab == null || prefabPools.ContainsKey(prefabPool.prefab.name)) return;
            prefabPool.spawnPool = this;
            prefabPools[prefabPool.prefab.name] = prefabPool;
            for (int i = prefabPool.Total; i < prefabPool.preloadAmount; i++)
                prefabPool.Park(prefabPool.NewInstance());
        }

        PrefabPool PoolOf(Transform prefab)
        {
            foreach (PrefabPool p in prefabPools.Values)
                if (p.prefab == prefab) return p;
            PrefabPool pool;
            prefabPools.TryGetValue(prefab.name, out pool);
            return pool;
        }

        public Transform Spawn(Transform prefab)
        {
            PrefabPool pool = PoolOf(prefab);
            if (pool == null)
            {
                pool = new PrefabPool(prefab);
                CreatePrefabPool(pool);
            }
            Transform inst = pool.Take();
            inst.SetParent(transform, false);
            inst.position = Vector3.zero;
            inst.rotation = Quaternion.identity;
            inst.gameObject.SetActive(true);
            spawned.Add(inst);
            return inst;
        }

        public void Despawn(Transform instance)
        {
            foreach (PrefabPool p in prefabPools.Values)
            {
                if (!p.Owns(instance)) continue;
                spawned.Remove(instance);
                p.Park(instance);
                return;
            }
            Debug.LogError(string.Format("SpawnPool {0}: {1} has not been spawned by this pool", poolName, instance != null ? instance.name : "null"));
        }

        public void DespawnAll()
        {
            foreach (Transform t in spawned.ToArray()) Despawn(t);
        }

        internal void CullDespawned()
        {
            foreach (PrefabPool p in prefabPools.Values) p.Cull();
        }
    }

    public class PrefabPool
    {
        public Transform prefab;
        public int preloadAmount;
        public float ExpireTime;

        internal SpawnPool spawnPool;
        readonly List<Transform> all = new List<Transform>();
        readonly List<Transform> idle = new List<Transform>();

        public PrefabPool(Transform prefab)
        {
            this.prefab = prefab;
        }

        internal int Total { get { return all.Count; } }

        internal bool Owns(Transform t) { return all.Contains(t); }

        internal Transform NewInstance()
        {
            Transform inst = Object.Instantiate(prefab.gameObject).transform;
            inst.name = prefab.name + (all.Count + 1).ToString("000");
            all.Add(inst);
            return inst;
        }

        internal Transform Take()
        {
            idle.RemoveAll(t => t == null);
            if (idle.Count == 0) return NewInstance();
            Transform inst = idle[0];
            idle.RemoveAt(0);
            return inst;
        }

        internal void Park(Transform inst)
        {
            inst.gameObject.SetActive(false);
            inst.SetParent(spawnPool.transform, false);
            if (!idle.Contains(inst)) idle.Add(inst);
        }

        internal void Cull()
        {
            foreach (Transform t in idle)
            {
                all.Remove(t);
                if (t != null) Object.Destroy(t.gameObject);
            }
            idle.Clear();
        }
    }
}
