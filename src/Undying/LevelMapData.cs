using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying
{
    /// <summary>
    /// Each level's scene and its map scene, by level id.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Level/LevelMapData")]
    public class LevelMapData : ScriptableObject
    {
        [Serializable]
        public class LevelMapItem
        {
            public string levelId;
            public AssetReference levelScene;
            public AssetReference mapScene;
        }

        [SerializeField] private List<LevelMapItem> levels = new List<LevelMapItem>();

        /// <summary>
        /// A new reference to the level's scene, so each load has its own handle; null for a
        /// level with no entry or no scene.
        /// </summary>
        public AssetReference GetLevelSceneAssetReferenceInstanced(string levelId)
        {
            return Instance(Find(levelId)?.levelScene);
        }

        public AssetReference GetMapSceneAssetReferenceInstanced(string levelId)
        {
            return Instance(Find(levelId)?.mapScene);
        }

        private LevelMapItem Find(string levelId)
        {
            return levels.Find(x => x.levelId == levelId);
        }

        private static AssetReference Instance(AssetReference reference)
        {
            if (reference == null || string.IsNullOrEmpty(reference.AssetGUID))
            {
                return null;
            }
            return new AssetReference(reference.AssetGUID) { SubObjectName = reference.SubObjectName };
        }
    }
}
