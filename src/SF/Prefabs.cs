/*
 * Pools copies of one prefab: Obtain reuses a copy from the free stack or instantiates one it
 * records as its own, Back deactivates a known copy, parents it under the root and stacks it as
 * free, and Remove forgets a copy in both collections.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SF
{
    /// <summary>
    /// Pool of the copies of one prefab: Obtain reuses a returned copy or makes a new one, Back
    /// returns a copy, Remove forgets a copy that is being destroyed.
    /// </summary>
    public class Prefabs
    {
        private readonly GameObject _prefab;
        private readonly Transform _root;
        private readonly Stack<Transform> _free = new Stack<Transform>();
        private readonly HashSet<Transform> _all = new HashSet<Transform>();

        public Prefabs(GameObject prefab, Transform root)
        {
            _prefab = prefab;
            _root = root;
        }

        public Transform Obtain(Transform parent, Vector3 position)
        {
            Transform item = null;
            // Destroyed copies compare equal to null in Unity, so they are popped and skipped.
            while (_free.Count > 0 && item == null)
            {
                item = _free.Pop();
            }

            if (item == null)
            {
                if (_prefab == null)
                {
                    return null;
                }

                item = Object.Instantiate(_prefab).transform;
                item.name = _prefab.name;
                _all.Add(item);
            }

            item.SetParent(parent);
            item.position = position;
            item.gameObject.SetActive(true);
            return item;
        }

        public void Back(Transform item)
        {
            // Ignores copies from elsewhere and copies already free, so a double Back cannot stack
            // a copy twice.
            if (item == null || !_all.Contains(item) || _free.Contains(item))
            {
                return;
            }

            item.gameObject.SetActive(false);
            item.SetParent(_root);
            _free.Push(item);
        }

        public void Remove(Transform item)
        {
            _all.Remove(item);
            if (_free.Contains(item))
            {
                // The rest are copied out top first; pushing them back from the last index keeps
                // their order.
                var rest = new List<Transform>(_free);
                rest.Remove(item);
                _free.Clear();
                for (int i = rest.Count - 1; i >= 0; i--)
                {
                    _free.Push(rest[i]);
                }
            }
        }
    }
}
