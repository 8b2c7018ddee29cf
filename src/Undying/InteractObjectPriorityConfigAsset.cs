/*
 * ScriptableObject asset holding a single serialized config whose class declares no fields.
 */
using UnityEngine;

namespace Undying
{
    public class InteractObjectPriorityConfigAsset : ScriptableObject
    {
        [System.Serializable]
        public class InteractObjectPriorityConfig
        {
        }

        [SerializeField]
        private InteractObjectPriorityConfig config;

    }
}
