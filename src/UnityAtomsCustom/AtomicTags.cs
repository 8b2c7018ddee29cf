using System.Collections.Generic;
using UnityEngine;

namespace UnityAtomsCustom
{
    /// <summary>
    /// Gives its GameObject string tags (string constants); active tagged objects are found by
    /// tag.
    /// </summary>
    public class AtomicTags : MonoBehaviour
    {
        private static readonly List<AtomicTags> _active = new List<AtomicTags>();

        [SerializeField] private List<StringConstant> tags = new List<StringConstant>();

        private void OnEnable()
        {
            if (!_active.Contains(this))
            {
                _active.Add(this);
            }
        }

        private void OnDisable()
        {
            _active.Remove(this);
        }

        public void AddTag(StringConstant tag)
        {
            if (tag != null && !tags.Contains(tag))
            {
                tags.Add(tag);
            }
        }

        private bool HasTag(string tag)
        {
            foreach (var t in tags)
            {
                if (t != null && t.Value == tag)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first active object with the tag, or null.
        /// </summary>
        public static GameObject FindByTag(string tag)
        {
            foreach (var tags in _active)
            {
                if (tags != null && tags.HasTag(tag))
                {
                    return tags.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Every active object with the tag, or null when there is none.
        /// </summary>
        public static GameObject[] FindAllByTag(string tag)
        {
            var found = new List<GameObject>();
            foreach (var tags in _active)
            {
                if (tags != null && tags.HasTag(tag))
                {
                    found.Add(tags.gameObject);
                }
            }

            return found.Count > 0 ? found.ToArray() : null;
        }
    }
}
