using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying
{
    /// <summary>
    /// The looks an enemy can take: models, each with a material, one picked at random per
    /// enemy, and the animator they share.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Enemy/AppearanceConfigAsset")]
    public class AppearanceConfigAsset : ScriptableObject
    {
        [Serializable]
        public class Appearance
        {
            public AssetReference model;
            public AssetReference material;
        }

        [SerializeField] private List<Appearance> appearances = new List<Appearance>();
        [SerializeField] private AssetReference animatorControllerRef;

        public AssetReference AnimatorControllerRef => animatorControllerRef;

        /// <summary>
        /// A model and its material picked at random; nulls when there is none.
        /// </summary>
        public (AssetReference model, AssetReference material) GetAppearance()
        {
            if (appearances.Count == 0)
            {
                return (null, null);
            }

            var appearance = appearances[UnityEngine.Random.Range(0, appearances.Count)];
            return (appearance.model, appearance.material);
        }
    }
}
