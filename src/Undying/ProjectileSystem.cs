/*
 * A game-system asset holding a serialized list of name and addressable prefab pairs; the shown
 * code only declares this data and reads none of it.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Projectile System")]
    public class ProjectileSystem : GameSystem.GameSystemBase
    {
        [Serializable]
        public class ProjectileConfig
        {
            public string name;
            public AssetReferenceGameObject prefab;
        }
        
        [SerializeField] ProjectileConfig[] projectileConfigs;
    }
}
