// Replacement for the object-pooling library (EZ_Pooling): a replacement that really pools.
// One pool per prefab, named after it. Instances live under the scene's EZ_PoolManager (or at the
// scene root when there is none); despawned ones wait there inactive until spawned again.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EZ_Pooling
{
    [Serializable]
    public class EZ_PoolSettings
    {
        public Transform prefab;
        public int preloadAmount;
    }

    public class EZ_PrefabPool
    {
        public string poolName;
        public Transform prefab;
        public List<Transform> despawnedList = new List<Transform>();
    }

    public class EZ_PoolManager : MonoBehaviour
    {
        // Set in the scene: the pools to fill with inactive instances at Awake.
        public List<EZ_PoolSettings> preloadedPools = new List<EZ_PoolSettings>();

        static EZ_PoolManager manager;
        static readonly Dictionary<string, EZ_PrefabPool> pools = new Dictionary<string, EZ_PrefabPool>();
        static readonly Dictionary<Transform, EZ_PrefabPool> owners = new Dictionary<Transform, EZ_PrefabPool>();
        static bool hooked;

        private void Awake()
        {
            Hook();
            manager = this;
            foreach (EZ_PoolSettings settings in preloadedPools)
            {
                EZ_PrefabPool pool = PoolFor(settings.prefab);
                for (int i = 0; i < settings.preloadAmount; i++)
                {
                    pool.despawnedList.Add(CreateInactive(pool));
                }
            }
        }

        public static EZ_PrefabPool GetPool(string poolName)
        {
            return pools.TryGetValue(poolName, out EZ_PrefabPool pool) ? pool : null;
        }

        public static Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation)
        {
            Hook();
            EZ_PrefabPool pool = PoolFor(prefab);
            Transform t = null;
            while (t == null && pool.despawnedList.Count > 0)
            {
                t = pool.despawnedList[pool.despawnedList.Count - 1];
                pool.despawnedList.RemoveAt(pool.despawnedList.Count - 1);
            }
            if (t == null)
            {
                t = CreateInactive(pool);
            }
            t.position = position;
            t.rotation = rotation;
            t.gameObject.SetActive(true);
            t.gameObject.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
            return t;
        }

        public static void Despawn(Transform instance)
        {
            if (instance == null)
            {
                return;
            }
            owners.TryGetValue(instance, out EZ_PrefabPool pool);
            if (pool != null && pool.despawnedList.Contains(instance))
            {
                return;
            }
            instance.gameObject.BroadcastMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
            instance.gameObject.SetActive(false);
            if (pool != null)
            {
                if (manager != null)
                {
                    instance.SetParent(manager.transform, false);
                }
                pool.despawnedList.Add(instance);
            }
        }

        static EZ_PrefabPool PoolFor(Transform prefab)
        {
            if (!pools.TryGetValue(prefab.name, out EZ_PrefabPool pool))
            {
                pool = new EZ_PrefabPool { poolName = prefab.name, prefab = prefab };
                pools[prefab.name] = pool;
            }
            return pool;
        }

        // The copy is made from the prefab switched off, so it starts inactive and wakes only when spawned.
        static Transform CreateInactive(EZ_PrefabPool pool)
        {
            GameObject prefab = pool.prefab.gameObject;
            bool wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            Transform t = manager != null ? Instantiate(pool.prefab, manager.transform) : Instantiate(pool.prefab);
            prefab.SetActive(wasActive);
            t.name = pool.poolName;
            owners[t] = pool;
            return t;
        }

        static void Hook()
        {
            if (!hooked)
            {
                hooked = true;
                Host.Resetting += Reset;
            }
        }

        static void Reset()
        {
            Host.Resetting -= Reset;
            hooked = false;
            manager = null;
            pools.Clear();
            owners.Clear();
        }
    }
}
