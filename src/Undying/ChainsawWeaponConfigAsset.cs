/*
 * An asset, created from the editor's create menu, that exposes one serializable
 * ChainsawWeaponConfig whose single field bulletCountPerGas defaults to 1.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(fileName = "NewChainsawWeaponConfig", menuName = "Undying/Weapons/Create New Chainsaw Weapon Config")]
    public class ChainsawWeaponConfigAsset : ScriptableObject
    {
        [SerializeField] ChainsawWeaponConfig config;

        public ChainsawWeaponConfig Config => config;

        [System.Serializable]
        public class ChainsawWeaponConfig
        {
            public int bulletCountPerGas = 1;
        }
    }
}
