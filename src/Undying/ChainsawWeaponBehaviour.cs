/*
 * A melee weapon that also carries a magazine of fuel, and it can attack only when the base melee
 * checks pass and the magazine is not empty. Each change made to the magazine through this class
 * raises OnMagazineChanged afterwards. When endurance runs out, the loaded fuel is handed back
 * through the magazine.
 */
using System;
using FMODUnity;
using UnityEngine;

namespace Undying {

    /// <summary>
    /// 電鋸
    /// </summary>
    public class ChainsawWeaponBehaviour : MeleeWeaponBehaviour, IWeaponWithMagazine
    {

        [SerializeField] Animator animator;
        [SerializeField] StudioEventEmitter idleSfxEmitter;
        /// <summary>
        /// This may be left unassigned in the inspector, because Init then adds one. The magazine
        /// properties below are only valid once Init has run.
        /// </summary>
        [SerializeField] GeneralMagazine magazine;
        public event Action OnMagazineChanged;
        
        public bool MagazineEmpty => magazine.IsEmpty;
        public bool MagazineFull => magazine.IsFull;
        public int BulletCount => magazine.BulletCount;
        public int MagazineCapacity => magazine.Capacity;
        public string BulletItemId => magazine.BulletItemId;
        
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
        
        protected override void Init(WeaponData weaponData) {
            base.Init(weaponData);

            if (magazine == null)
            {
                magazine = gameObject.AddComponent<GeneralMagazine>();
            }
            
            // Init(this) runs for both a serialized and an added magazine and binds it to this
            // weapon.
            magazine.Init(this);
        }

        protected override void OnStart() {
            base.OnStart();
            animator.enabled = true;
            GetComponent<Animator>().SetBool("Active",true);
        }

 

        protected override void Update() {
            base.Update();
            // The idle sound runs only while the weapon is visible, and this is checked again
            // every frame.
            idleSfxEmitter.enabled = Visible;
        }

        public override bool CheckAttackCondition() {
            if (!base.CheckAttackCondition())
            {
                return false;
            }

            if (MagazineEmpty)
            {
                return false;
            }

            return true;
        }

        public override void CostEndurance() {
            base.CostEndurance();

            // 耐久耗尽时，将燃料退回
            if (ItemRef.Endurance <= 0) {
                magazine.ReturnBullets();
                OnMagazineChanged?.Invoke();
            }
        }
    }

}
