// Stand-in for Unity Atoms' tags (UnityAtoms.Tags): a component giving its GameObject string tags, found by tag.
using System.Collections.Generic;
using System.Linq;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace UnityAtoms.Tags
{
    public class AtomTags : MonoBehaviour
    {
        static readonly List<AtomTags> all = new List<AtomTags>();

        [SerializeField] List<StringConstant> _tags = new List<StringConstant>();

        void OnEnable()
        {
            if (!all.Contains(this)) all.Add(this);
        }

        void OnDisable() => all.Remove(this);

        // The first active GameObject carrying the tag, or null.
        public static GameObject FindByTag(string tag)
        {
            var found = all.FirstOrDefault(t => t != null && t._tags.Any(c => c != null && c.Value == tag));
            return found != null ? found.gameObject : null;
        }
    }
}
