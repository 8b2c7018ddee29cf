/*
 * Lets a pooled object send itself back to its per-prefab pool and removes it from that pool when
 * it is destroyed; with no pool set, both do nothing.
 */
using SF;
using UnityEngine;

namespace Undying
{
    public class PoolElement : MonoBehaviour
    {
        public Prefabs Pool { get; set; }

        /// <summary>
        /// 返还对象池
        /// </summary>
        public void ReturnToPool()
        {
            if (Pool != null)
            {
                Pool.Back(transform);
            }
        }

        private void OnDestroy()
        {
            if (Pool != null)
            {
                Pool.Remove(transform);
            }
        }
    }
}
