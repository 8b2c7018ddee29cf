/*
 * Extends SPool so every object it hands out carries a PoolElement pointing at the per-prefab pool
 * it came from, which lets the object return itself later.
 */
using SF;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// SPool加上PoolElement功能
    /// </summary>
    public class Pool : SPool
    {
        public override Transform Obtain(string prefab)
        {
            var go = base.Obtain(prefab);
            if (go == null)
            {
                return null;
            }

            // 无论是新建还是从池中获取，都要确保它有PoolElement组件
            if (!go.TryGetComponent<PoolElement>(out var element))
            {
                element = go.gameObject.AddComponent<PoolElement>();
            }
            element.Pool = this[prefab];

            return go;
        }
    }
}
