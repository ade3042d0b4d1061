using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Hands out copies of an asset's prefab and takes them back for reuse. The prefab's IPooled
    /// components hear OnPrePool when its pool is made; each instance's hear OnInstantiate when it is
    /// handed out and OnRelease when it comes back.
    /// </summary>
    public static class PoolManager
    {
        private class Pool
        {
            public readonly Stack<PooledObject> free = new Stack<PooledObject>();
            public readonly HashSet<string> scenes = new HashSet<string>();
        }

        private static readonly Dictionary<MagicAsset, Pool> pools = new Dictionary<MagicAsset, Pool>();

        public static (GameObject, PooledObject) Instantiate(MagicAsset asset, Transform parent)
        {
            if (!pools.TryGetValue(asset, out var pool))
            {
                pools[asset] = pool = new Pool();
                foreach (var pooled in asset.prefab.GetComponents<IPooled>())
                {
                    for (var preload = pooled.OnPrePool(); preload.MoveNext();)
                    {
                    }
                }
            }

            PooledObject instance = null;
            while (!instance && pool.free.Count > 0)
            {
                instance = pool.free.Pop();
            }

            if (instance)
            {
                instance.transform.SetParent(parent, false);
            }
            else
            {
                instance = Object.Instantiate(asset.prefab, parent).AddComponent<PooledObject>();
                instance.asset = asset;
            }

            pool.scenes.Add(instance.gameObject.scene.name);
            instance.gameObject.SetActive(true);
            foreach (var pooled in instance.GetComponents<IPooled>())
            {
                pooled.OnInstantiate();
            }

            return (instance.gameObject, instance);
        }

        /// <summary>
        /// Deactivates the instance and keeps it for reuse; with destroy it is destroyed instead.
        /// With detach it leaves its parent.
        /// </summary>
        public static void Release(PooledObject pooledObject, bool destroy, bool detach)
        {
            if (!pooledObject)
            {
                return;
            }

            foreach (var pooled in pooledObject.GetComponents<IPooled>())
            {
                pooled.OnRelease();
            }

            if (destroy || !pools.TryGetValue(pooledObject.asset, out var pool))
            {
                Object.Destroy(pooledObject.gameObject);
                return;
            }

            pooledObject.gameObject.SetActive(false);
            if (detach)
            {
                pooledObject.transform.SetParent(null, false);
            }

            pool.free.Push(pooledObject);
        }

        public static void Release(GameObject gameObject, bool destroy)
        {
            Release(gameObject ? gameObject.GetComponent<PooledObject>() : null, destroy, false);
        }

        /// <summary>
        /// Forgets the scene as a user of the pools; a pool no loaded scene uses any more has its
        /// kept instances destroyed and is dropped.
        /// </summary>
        public static void ReleaseScene(string sceneName)
        {
            foreach (var pair in pools.ToList())
            {
                pair.Value.scenes.Remove(sceneName);
                if (pair.Value.scenes.Count == 0)
                {
                    foreach (var kept in pair.Value.free.Where(p => p))
                    {
                        Object.Destroy(kept.gameObject);
                    }

                    pools.Remove(pair.Key);
                }
            }
        }
    }
}
