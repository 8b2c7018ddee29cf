/*
 * Holds a WeaponBehaviour reference, assigned in the Inspector or through SetWeapon, and exposes
 * it read-only through Weapon; the component does nothing else with it.
 */
using Cinemachine;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace Undying
{
    public class TimelineWeaponBinder : MonoBehaviour
    {
        [SerializeField] private WeaponBehaviour weapon;
        
        /// <summary>
        /// 获得被绑定的武器
        /// </summary>
        public WeaponBehaviour Weapon => weapon;
        
        /// <summary>
        /// 设置被绑定的武器
        /// </summary>
        public void SetWeapon(WeaponBehaviour weaponBehaviour)
        {
            weapon = weaponBehaviour;
        }

        
    }
}
