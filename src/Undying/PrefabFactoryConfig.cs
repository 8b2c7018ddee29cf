/*
 * Holds the Addressables prefab references for HP bars, search-target controllers and head info.
 * The static Instance is set in Awake, so PrefabFactory can use them only after this component has
 * woken.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying
{
    public class PrefabFactoryConfig : MonoBehaviour
    {
        [SerializeField]
        public AssetReferenceGameObject hpBarPrefab;
        
        [SerializeField]
        public AssetReferenceGameObject hpBarLongPrefab;
        
        [SerializeField]
        public AssetReferenceGameObject hpBarMidPrefab;
        
        [SerializeField]
        public AssetReferenceGameObject hpBarShortPrefab;
       
        [SerializeField]
        public AssetReferenceGameObject searchTargetController;

        [SerializeField]
        public AssetReferenceGameObject headInfo;

        public static PrefabFactoryConfig Instance { get; private set; }

        /// <summary>
        /// Clears the static instance at subsystem registration, so a destroyed component from an
        /// earlier play session is not kept when domain reload is disabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Reload()
        {
            Instance = null;
        }

        private void Awake()
        {
            Instance = this;
        }
    }
}
