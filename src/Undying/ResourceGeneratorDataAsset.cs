/*
 * Config asset holding a list of entries, each pairing a level id string with an array of item
 * descriptions; it has no lookup logic.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/ResourceGeneratorDataAsset")]
    public class ResourceGeneratorDataAsset : ScriptableObject
    {
        [System.Serializable]
        public class ResourceGeneratorData
        {
            public string levelId;
            public ItemDescription[] items;
        }

        public List<ResourceGeneratorData> datas;
    }
}
