/*
 * Keeps a character's costumes in three serialized lists, one per slot, and builds an id lookup
 * over them once Unity has deserialized the asset. GetInfo builds the lookup itself if it is still
 * missing, so lookups work before the callback has run. CostumeInfos walks the same lists without
 * the lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying.Costumes
{
    /// <summary>
    /// A character's costumes by slot, found by id once deserialized.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Costumes/CostumesConfig")]
    public class CostumesConfig : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField] private List<CostumeInfo> headInfos = new List<CostumeInfo>();
        [SerializeField] private List<CostumeInfo> bodyInfos = new List<CostumeInfo>();
        [SerializeField] private List<CostumeInfo> suitInfos = new List<CostumeInfo>();

        /// <summary>
        /// Filled by OnAfterDeserialize in the order head, body, suit. A later costume with the
        /// same id replaces an earlier one, so a suit sharing a head's id wins.
        /// </summary>
        private Dictionary<string, CostumeInfo> _byId;

        public IReadOnlyList<CostumeInfo> HeadInfos => headInfos;
        public IReadOnlyList<CostumeInfo> BodyInfos => bodyInfos;
        public IReadOnlyList<CostumeInfo> SuitInfos => suitInfos;

        /// <summary>
        /// Every costume of the character: heads, then bodies, then suits.
        /// </summary>
        public IEnumerable<CostumeInfo> CostumeInfos
        {
            get
            {
                foreach (var list in new[] { headInfos, bodyInfos, suitInfos })
                {
                    if (list == null)
                    {
                        continue;
                    }

                    foreach (var info in list)
                    {
                        yield return info;
                    }
                }
            }
        }

        /// <summary>
        /// The costume with the id, or null.
        /// </summary>
        public CostumeInfo GetInfo(string costumeId)
        {
            if (_byId == null)
            {
                OnAfterDeserialize();
            }

            // A null id is answered with null up front, since a dictionary lookup with a null key
            // would throw.
            return costumeId != null && _byId.TryGetValue(costumeId, out var info) ? info : null;
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            _byId = new Dictionary<string, CostumeInfo>();
            foreach (var list in new[] { headInfos, bodyInfos, suitInfos })
            {
                if (list == null)
                {
                    continue;
                }

                foreach (var info in list)
                {
                    // Null entries and entries with no id stay out of the lookup, so GetInfo never
                    // finds them, though CostumeInfos still yields them.
                    if (info != null && !string.IsNullOrEmpty(info.Id))
                    {
                        _byId[info.Id] = info;
                    }
                }
            }
        }
    }
}
