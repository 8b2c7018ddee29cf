/*
 * Supplies the shared base for game characters: a MonoBehaviour implementing the character, life,
 * damage, attacker, minimap and speaker interfaces with inert virtual defaults that subclasses
 * override. It also manages a single right-hand equipment instance, deriving weapon, melee or
 * ranged views and move and attack speeds from it. Cool timers are stored in a lazily created
 * array that grows on demand, and a knock-back effect is counted down per frame before being
 * applied. Small data classes for knock-back, stun and per-character AI values sit alongside.
 */
using System;
using System.Collections.Generic;
using SF;
using UnityEngine;
using UnityEngine.AI;
using Undying.GameCharacter;
using Undying.Actor;
using Undying.Inventory.Core;

namespace Undying
{
    /// <summary>
    /// Knock-back data; UpdateMoveBackEffect subtracts elapsed time from remainTime and drops the
    /// effect once it reaches zero.
    /// </summary>
    public class MoveBackEffect
    {
        public Vector3 direction;
        public float speed;
        public float remainTime;

        public MoveBackEffect(Vector3 dir, float spd, float time)
        {
            direction = dir;
            speed = spd;
            remainTime = time;
        }
    }

    /// <summary>
    /// Holds only the remaining stun time.
    /// </summary>
    public class StunEffect
    {
        public float remainTime;

        public StunEffect(float time)
        {
            remainTime = time;
        }
    }

    /// <summary>
    /// Every default here describes a living, non-dead character with 0 Hp and 100 maximum Hp until
    /// a subclass overrides Dead, Hp and the other virtual members.
    /// </summary>
    public abstract class Character : MonoBehaviour, Undying.GameCharacter.ICharacter, ILife, IDestructible, IAttackTarget, IExistable, IAttacker, IMinimapActor, ISpeaker
    {
        private FXController weakPointFXCtrl;

        #region IDestructable
        /// <summary>
        /// The minimap proxy and Destructed both follow Dead, so a character stops showing on the
        /// minimap and counts as destructed at the same time.
        /// </summary>
        public bool MinimapProxyActive => !Dead;
        public virtual bool Destructed => Dead;
        /// <summary>
        /// Fixed for every character since these members are not virtual.
        /// </summary>
        public float DestroyExp => 2f;
        public virtual bool CanBeAttackWhenDestructed => false;

        /// <summary>角色頭的transform</summary>
        public virtual Transform HeadTransform => transform;

        /// <summary>角色腳底的transform</summary>
        public virtual Transform FootTransform => transform;
        public virtual AttackTargetType AttackTargetType => AttackTargetType.Undefined;

        public int HitCostEndurance => 1;

        public virtual void OnDamage(IAttackDamage damage)
        {
        }

        #endregion IDestructable

        public GameObject Entity => this.gameObject;

        /// <summary>
        /// Attackable exactly while alive unless overridden.
        /// </summary>
        public virtual bool CanBeAttack => (!Dead);

        public virtual int Hp => 0;

        public virtual int HpUpperLimit => 100;

        public virtual bool Dead => false;

        public virtual bool CheckItemIsEquipped(Inventory.ItemReference itemRef)
        {
            return false;
        }

        public virtual bool IsAttacking()
        {
            return false;
        }

        public virtual void Activate()
        {
            gameObject.SetActive(true);
        }

        public virtual void Deactivate()
        {
            gameObject.SetActive(false);
        }

        public virtual AttackerType GetAttackerType
        {
            get { return AttackerType.Robot; }
        }

        public virtual void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo)
        {
        }

        public virtual void HandleAttack(IAttackDamage damage)
        {
        }

        /// <summary>
        /// The effect is cleared before it is applied, so the frame on which it expires gives no
        /// push: remainTime 0.05 with deltaTime 0.1 drops to -0.05 and is nulled.
        /// </summary>
        protected virtual void UpdateMoveBackEffect(float deltaTime)
        {
            if (_moveBackEffect == null)
            {
                return;
            }

            _moveBackEffect.remainTime -= deltaTime;
            if (_moveBackEffect.remainTime <= 0)
            {
                _moveBackEffect = null;
            }

            if (_moveBackEffect != null)
                ApplyMoveBackEffect(deltaTime);
        }

        /// <summary>
        /// Empty by default; subclasses decide how direction and speed move them.
        /// </summary>
        protected virtual void ApplyMoveBackEffect(float deltaTime)
        {
        }

        public virtual string GetAttackerId => this.gameObject.name;

        public virtual void Initialize()
        {
        }

        public virtual bool CanSpeak => true;

        public virtual SearchTargetUser FindTarget()
        {
            return null;
        }

        /// <summary>
        /// 角色掉落點
        /// </summary>
        public virtual void OnDrop()
        {
        }

        #region Transform

        /// <summary>
        /// The this != null test uses Unity's destroyed-object check, so after destruction the
        /// getter returns the cached value or null instead of touching transform.
        /// </summary>
        public Transform CacheTransform
        {
            get
            {
                if (_cacheTransform == null && this != null)
                {
                    _cacheTransform = transform;
                }

                return _cacheTransform;
            }
        }

        /// <summary>
        /// Rotates the parent, not this transform, so the character must have a parent.
        /// </summary>
        public void SetRotation(Vector3 eulerAngle)
        {
            transform.parent.eulerAngles = eulerAngle;
        }

        #endregion Transform

        public virtual void OnDead()
        {

        }

        /// <summary>
        /// Looks up the component on every access; null when nothing is equipped or the equipment
        /// has no WeaponBehaviour.
        /// </summary>
        public WeaponBehaviour CurrentWeapon
        {
            get
            {
                if (rightHandEquipment == null)
                    return null;
                return rightHandEquipment.GetComponent<WeaponBehaviour>();
            }
        }

        public EquipmentInstance RightHandEquipment
        {
            get { return rightHandEquipment; }
        }

        public Transform ModelTransform
        {
            get { return _modelTransform; }

            set { _modelTransform = value; }
        }

        /// <summary>
        /// The as cast yields null when the current weapon is some other kind, the same as having
        /// no weapon.
        /// </summary>
        public MeleeWeaponBehaviour MeleeWeapon
        {
            get
            {
                if (CurrentWeapon == null)
                    return null;
                return CurrentWeapon as MeleeWeaponBehaviour;
            }
        }

        public RangeWeaponBehaviour RangeWeapon
        {
            get
            {
                if (CurrentWeapon == null)
                    return null;
                return CurrentWeapon as RangeWeaponBehaviour;
            }
        }


        public WeaponData GetWeaponData()
        {
            return GetWeaponDataInternal();
        }

        /// <summary>
        /// Only an ItemBoundWeaponBehaviour supplies data; other weapons and no weapon both give
        /// null.
        /// </summary>
        protected virtual WeaponData GetWeaponDataInternal()
        {
            if (CurrentWeapon != null)
            {
                return (CurrentWeapon as ItemBoundWeaponBehaviour)?.WeaponData;
            }
            return null;
        }

        /// <summary>
        /// Any existing equipment is destroyed first, so if the factory then fails the hand stays
        /// empty.
        /// </summary>
        protected virtual void EquipRightHand(Inventory.ItemReference itemRef)
        {
            if (HasRightHandEquipment())
            {
                UnEquipRightHand();
            }

            Transform parentNode = GetWeaponParentNode();
            var equipment = EquipmentInstanceFactory.Create(gameObject, itemRef, parentNode);
            if (equipment == null)
            {
                Debug.LogError("Null Weapon");
                return;
            }

            rightHandEquipment = equipment;
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, but the reference is cleared
        /// immediately so HasRightHandEquipment reports false at once.
        /// </summary>
        public virtual void UnEquipRightHand()
        {
            if (rightHandEquipment != null)
            {
                Destroy(rightHandEquipment.gameObject);
            }

            rightHandEquipment = null;
        }

        protected virtual bool HasRightHandEquipment()
        {
            return rightHandEquipment != null;
        }

        /// <summary>
        /// The equipment is parented to the character's own transform unless overridden.
        /// </summary>
        protected virtual Transform GetWeaponParentNode()
        {
            return transform;
        }

        #region GetTransform

        public Transform GetTransform()
        {
            return transform;
        }

        #endregion GetTransform

        private Transform _cacheTransform;

        protected Detector _attack;

        private Transform _backNode;
        protected const string _weaponNodeName = "node_handgun";

        [SerializeField]
        protected Transform _modelTransform;

        protected EquipmentInstance rightHandEquipment;

        protected MoveBackEffect _moveBackEffect;
        protected StunEffect _stunEffect;

        #region GetCoolTimer

        /// <summary>
        /// Created with two slots on first use and replaced by a larger array when a higher index
        /// is requested.
        /// </summary>
        private SF.CoolTimer[] _timers;

        /// <summary>根據時間Index index 越小優先序越高 /Defult index is 0, 1 </summary>
        public SF.CoolTimer GetCoolTimer(int index)
        {
            if (_timers == null)
            {
                _timers = new SF.CoolTimer[2];
            }

            // Above 10 the call logs an error and returns null, so callers must handle null.
            if (index > 10) //index不應該這麼大
            {
                global::SLog.Error(this.gameObject, "index outof ! " + index);
                return null;
            }

            SF.CoolTimer cache;
            // The array grows to exactly index + 1. Since index is at least _timers.Length here,
            // copying index elements would read past the old array, so the copy length is the old
            // length.
            if (index >= _timers.Length)
            {
                //重造記憶體
                var tempArry = new SF.CoolTimer[index + 1];
                Array.Copy(_timers, tempArry, _timers.Length);
                // The requested slot gets a default-constructed timer; slots skipped over by the
                // growth stay null until they are asked for.
                tempArry[index] = new SF.CoolTimer();
                _timers = tempArry;
            }

            cache = _timers[index];

            // Slots that are still empty get a timer constructed with 0f, so repeated calls with
            // one index always return the same instance.
            if (cache == null)
            {
                cache = new SF.CoolTimer(0f);
                _timers[index] = cache;
            }

            return cache;
        }

        #endregion GetCoolTimer

        /// <summary>依照武器類型獲得 武器移動速度</summary>
        protected float WeaponMoveSpeed
        {
            get
            {
                if (GetWeaponData() == null)
                    return 2;

                switch (GetWeaponData().AnimaType)
                {
                    case WeaponAnimaType.Handgun:
                    case WeaponAnimaType.Handgun_Alt:
                        return SingletonData.PlayerConfig.moveSpeed_Handgun;
                    case WeaponAnimaType.SpearKnife:
                        return 1.5f;
                    case WeaponAnimaType.DoubleHand:
                    case WeaponAnimaType.Effect_Fire_Alt:
                    case WeaponAnimaType.Bow_Alt:
                        return SingletonData.PlayerConfig.moveSpeed_DoubleHand;
                    case WeaponAnimaType.Knife:
                        return SingletonData.PlayerConfig.moveSpeed_Knife;
                    case WeaponAnimaType.WarSword:
                        return SingletonData.PlayerConfig.movespeed_warsword;
                    case WeaponAnimaType.PeachWoodSword:
                        return SingletonData.PlayerConfig.movespeed_peachwoodsword;
                    default:
                        return 2;
                }
            }
        }

        /// <summary>依照武器類型獲得 武器攻速</summary>
        public float WeaponSpeed
        {
            get
            {
                if (MeleeWeapon == null)
                    return 1;
                switch (MeleeWeapon.WeaponData.AnimaType)
                {
                    case WeaponAnimaType.Handgun:
                        return 1;
                    case WeaponAnimaType.SpearKnife:
                        return 2;
                    case WeaponAnimaType.DoubleHand:
                        return 2;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Reads and writes the world position of this object's transform; MoveToward goes through
        /// it so overrides change how steps are applied.
        /// </summary>
        public virtual Vector3 Position
        {
            get => transform.position;
            set => transform.position = value;
        }

        /// <summary>
        /// Moves one step of speed * deltaTime straight toward the destination; true once within
        /// stopDistance of it. Characters that walk a navigation path override this.
        /// </summary>
        public virtual bool MoveToward(Vector3 destination, float speed, float deltaTime, float stopDistance)
        {
            Vector3 position = Position;
            Vector3 offset = destination - position;
            // Already within range returns true without moving.
            if (offset.magnitude <= stopDistance)
            {
                return true;
            }
            // MoveTowards never overshoots: 5 units away at speed 2 with deltaTime 0.5 moves 1
            // unit, leaving 4, which returns false for stopDistance 0.5.
            Position = Vector3.MoveTowards(position, destination, speed * deltaTime);
            return Vector3.Distance(Position, destination) <= stopDistance;
        }

        public float ToughValue { get; set; }

        public virtual bool IsTrapped { get; protected set; }

        public virtual bool IsDying => false;
        public virtual float DyingProgress => 0;

        public virtual void RecoverFromDying()
        {
        }

        #region WeaponArmor

        public float WeaponArmor { get; set; }

        #endregion //WeaponArmor

        protected readonly List<GameObject> decoEquipments = new List<GameObject>();

        public virtual CharacterType CharacterType { get; }

        public virtual bool CanBeCaught => false;
    }

    /// <summary>
    /// Plain per-character values with no behaviour of its own.
    /// </summary>
    public class CharacterBlackboard
    {
        public float _idleTime;
        public float _pauseTime;
        public int _attackAnimIndex;
        public float _armor;
    }
}
