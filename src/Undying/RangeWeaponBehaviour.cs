/*
 * Ranged weapon that keeps its ammo in a GeneralMagazine component. It raises OnMagazineChanged
 * after each magazine operation so listeners can refresh, even when the magazine call returned
 * early and changed nothing.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Undying
{
    /// <summary>
    /// 远程武器行为
    /// </summary>
    public class RangeWeaponBehaviour : ItemBoundWeaponBehaviour, IWeaponWithMagazine
    {
        public event Action OnMagazineChanged;

        /// <summary>
        /// Optional in the Inspector; Init adds one when it is missing.
        /// </summary>
        [SerializeField]
        private GeneralMagazine magazine;
        
        // 弹匣是否为空 弹药数量是否为0
        public bool MagazineEmpty => magazine.IsEmpty;
        // 弹匣是否为满 弹药是否到达上限
        public bool MagazineFull => magazine.IsFull;
        //      弹药
        public int BulletCount => magazine.BulletCount;
        //      容量
        public int MagazineCapacity => magazine.Capacity;
        //      类型 Item Id
        public string BulletItemId => magazine.BulletItemId;
        // 换弹 会减少背包弹药 换弹逻辑为在换弹后需要将弹药消息
        public void Reload()
        {
            magazine.Reload();
            OnMagazineChanged?.Invoke();
        }
        public void CostBullet()
        {
            magazine.CostBullet();
            OnMagazineChanged?.Invoke();
        }
        public void ClearWeaponBullet()
        {
            magazine.ClearBullet();
            OnMagazineChanged?.Invoke();
        }

        protected override void Init(WeaponData weaponData)
        {
            base.Init(weaponData);
         
            if (magazine == null)
            {
                magazine = this.gameObject.AddComponent<GeneralMagazine>();
            }
            // The magazine must be bound here, before any magazine property is read, since they
            // all go through the bound weapon.
            magazine.Init(this);

        }

        public override bool CheckAttackCondition()
        {
            if (!base.CheckAttackCondition())
            {
                return false;
            }

            // Blocks attacks when no rounds are loaded, on top of the base checks.
            if (MagazineEmpty)
            {
                return false;    
            }

            return true;
        }

        public override void CostEndurance()
        {
            
            base.CostEndurance();
            // Once endurance reaches zero, loaded rounds are returned as ammo items and the
            // magazine is cleared.
            if (ItemRef.Endurance <= 0)
            {
                magazine.ReturnBullets();
                OnMagazineChanged?.Invoke();
            }
        }
    }
}
