/*
 * An editor-made asset pairing level ids with resource-point counts; it has no lookup of its own,
 * only the public list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// How many zombie-herd resource points each level counts.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Level/LevelTotalResourcePointCountConfig")]
    public class LevelTotalResourcePointCountConfig : ScriptableObject
    {
        [Serializable]
        public class ConfigItem
        {
            public string levelId;
            public int zombieHerdResourcePointCount;
        }

        /// <summary>
        /// Nothing here keeps level ids unique.
        /// </summary>
        public List<ConfigItem> configs = new List<ConfigItem>();
    }
}
