using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Reuses objects made from a prefab per key: a returned object is deactivated and kept, and
    /// the next request for that key hands it out again before a new one is made.
    /// </summary>
    public class GameObjectPooler : MonoBehaviour
    {
        [Serializable]
        public class PoolEntry
        {
            public string key;
            public GameObject prefab;
        }

        [SerializeField] private List<PoolEntry> entries = new List<PoolEntry>();

        private readonly Dictionary<string, Stack<GameObject>> _pools = new Dictionary<string, Stack<GameObject>>();

        /// <summary>
        /// Null for a key with no prefab.
        /// </summary>
        public GameObject GetPooledObject(string key)
        {
            if (_pools.TryGetValue(key, out var pool))
            {
                while (pool.Count > 0)
                {
                    var pooled = pool.Pop();
                    if (pooled != null)
                    {
                        return pooled;
                    }
                }
            }

            var entry = entries.Find(x => x.key == key);
            if (entry == null || entry.prefab == null)
            {
                Debug.LogError($"GameObjectPooler: no prefab for key {key}");
                return null;
            }

            return Instantiate(entry.prefab, transform);
        }

        public void ReturnToPool(GameObject obj, string key)
        {
            if (obj == null)
            {
                return;
            }

            obj.SetActive(false);
            obj.transform.SetParent(transform);
            if (!_pools.TryGetValue(key, out var pool))
            {
                pool = new Stack<GameObject>();
                _pools[key] = pool;
            }

            pool.Push(obj);
        }
    }
}
