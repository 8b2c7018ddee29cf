/*
 * Asset that stores a list of levels through Odin serialization.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Undying.World;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/LevelDataAsset")]
    public class LevelDataAsset : SerializedScriptableObject
    {
        /// <summary>
        /// Unity's own serializer skips this list, and Odin's serializer stores it instead.
        /// </summary>
        [System.NonSerialized]
        [OdinSerialize] public List<Level> levels;
    }
}
