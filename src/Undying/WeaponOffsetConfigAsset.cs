/*
 * Asset holding one WeaponOffsetConfig, which is a list of position and rotation offsets, each
 * tagged with a weapon animation type. Config exposes it read-only.
 */
using System;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/WeaponOffsetConfigAsset")]
    public class WeaponOffsetConfigAsset : ScriptableObject
    {
        [SerializeField] private WeaponOffsetConfig config;

        public WeaponOffsetConfig Config => config;

        [Serializable]
        public class WeaponOffsetConfig
        {
            public ConfigItem[] configItems;
            [Serializable]
            public class ConfigItem
            {
                public WeaponAnimaType animaType;
                public Vector3 position;
                public Vector3 rotation;
            }
        }
    }
}
