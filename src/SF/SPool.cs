using System.Collections.Generic;
using UnityEngine;

namespace SF
{
    /// <summary>
    /// A set of prefab pools named by prefab name, registered in SPools under its id.
    /// </summary>
    public class SPool : MonoBehaviour
    {
        [SerializeField] private string _poolId;
        [SerializeField] private List<GameObject> _prefabs = new List<GameObject>();

        private Dictionary<string, Prefabs> _groups;

        public Prefabs this[string prefab]
        {
            get
            {
                EnsureGroups();
                _groups.TryGetValue(prefab, out var group);
                return group;
            }
        }

        protected virtual void Awake()
        {
            EnsureGroups();
            if (!string.IsNullOrEmpty(_poolId))
            {
                SPools.Pools[_poolId] = this;
            }
        }

        protected virtual void OnDestroy()
        {
            if (!string.IsNullOrEmpty(_poolId) && SPools.Pools.TryGetValue(_poolId, out var pool) && pool == this)
            {
                SPools.Pools.Remove(_poolId);
            }
        }

        /// <summary>
        /// A copy of the named prefab under this pool, or null when the name is unknown.
        /// </summary>
        public virtual Transform Obtain(string prefab)
        {
            var group = this[prefab];
            if (group == null)
            {
                Debug.LogError($"[SPool] unknown prefab {prefab}");
                return null;
            }

            return group.Obtain(transform, transform.position);
        }

        private void EnsureGroups()
        {
            if (_groups != null)
            {
                return;
            }

            _groups = new Dictionary<string, Prefabs>();
            foreach (var prefab in _prefabs)
            {
                if (prefab == null)
                {
                    continue;
                }

                var group = new Prefabs(prefab, transform);
                _groups[prefab.name] = group;
                // Pools are also asked with the file name of the prefab.
                _groups[prefab.name + ".prefab"] = group;
            }
        }
    }

    public static class SPools
    {
        public static readonly Dictionary<string, SPool> Pools = new Dictionary<string, SPool>();
    }
}
