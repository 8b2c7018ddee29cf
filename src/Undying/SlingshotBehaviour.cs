/*
 * Spawns slingshot projectiles from Addressables prefabs looked up by name. This is done through
 * two builders that SlingshotBehaviour creates once in OnAwake and reuses. Each builder stores
 * settings through chained With calls. Build then instantiates the prefab, adds a fly component,
 * initialises it and subscribes the hit callback. Reset is empty, so settings persist between
 * builds and any value not set again keeps its previous one. The behaviour also exposes
 * enhancement-based factors read from the item's info, plus flags that decide whether target
 * projectiles carry poison or paralysis buffs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    
    public class DirectionProjectileBuilder
    {
        private readonly SlingshotBehaviour _weaponBehaviour;
        private string _projectileId;
        
        private Vector3 _origin;
        private Vector3 _direction;

        /// <summary>
        /// Used only until WithSpeed is called; the slingshot always passes its stone speed.
        /// </summary>
        private float _speed = 1f;
        //用于计算弹弓的伤害信息
        private Action<IAttackTarget, Vector3> _hitCallback;
        
        public DirectionProjectileBuilder(SlingshotBehaviour weaponBehaviour)
        {
            _weaponBehaviour = weaponBehaviour;
        }

        public DirectionProjectileBuilder WithBasic(string projectileId, 
            Vector3 origin,
            Vector3 direction)
        {
            this._projectileId = projectileId;
            this._origin = origin;
            this._direction = direction;
            return this;
        }

        public DirectionProjectileBuilder WithHitCallback(Action<IAttackTarget, Vector3> hitCallback)
        {
            this._hitCallback = hitCallback;
            return this;
        }

        public DirectionProjectileBuilder WithSpeed(float speed)
        {
            this._speed = speed;
            return this;
        }
        
        public GameObject Build()
        {
            GameObject projectileRoot = _weaponBehaviour.GetProjectile(_projectileId);
            var pfb = projectileRoot.AddComponent<ProjectileDirectionalFly>();
            pfb.Init(_weaponBehaviour, _origin, _direction, _speed);
            // A null callback leaves the event unsubscribed.
            if (_hitCallback != null)
            {
                pfb.OnHitEvent += _hitCallback;
            }
            // This builder starts the projectile moving itself; the target builder returns its
            // projectile without calling StartFly.
            pfb.StartFly();
            return projectileRoot;
        }

        public void Reset()
        {
        }
    }

    public class TargetProjectileBuilder
    {
        private readonly SlingshotBehaviour _weaponBehaviour;
        private string _projectileId;
        
        private Vector3 _origin;
        private GameObject _hitTarget;
        private Transform _trackTarget;
        private Vector3 _offset;
        private float _speed = 1f;
        /// <summary>
        /// Stays at 100 unless WithMaxDistance is called, and CreateTargetProjectile never calls
        /// it.
        /// </summary>
        private float _maxDistance = 100f;
        
        private Action<IAttackTarget, Vector3> _hitCallback;
        
        public TargetProjectileBuilder(SlingshotBehaviour weaponBehaviour)
        {
            _weaponBehaviour = weaponBehaviour;
        }

        public TargetProjectileBuilder WithBasic(string projectileId,
            Vector3 origin,
            GameObject hitTarget, Transform trackTarget,
            Vector3 offset)
        {
            this._projectileId = projectileId;
            this._origin = origin;
            this._hitTarget = hitTarget;
            this._trackTarget = trackTarget;
            this._offset = offset;
            return this;
        }

        public TargetProjectileBuilder WithHitCallback(Action<IAttackTarget, Vector3> hitCallback)
        {
            this._hitCallback = hitCallback;
            return this;
        }

        public TargetProjectileBuilder WithSpeed(float speed)
        {
            this._speed = speed;
            return this;
        }

        public TargetProjectileBuilder WithMaxDistance(float maxDistance)
        {
            this._maxDistance = maxDistance;
            return this;
        }

        public GameObject Build()
        {
            GameObject projectileRoot = _weaponBehaviour.GetProjectile(_projectileId);
            var pfb = projectileRoot.AddComponent<ProjectileTargetFly>();
            pfb.Init(_weaponBehaviour, _origin,
                 _hitTarget, _trackTarget,_offset,
                 _speed, _maxDistance);

            // Buffs are attached only in the target builder; direction projectiles never get them.
            if (_weaponBehaviour.WithPoisonDamageEffect)
            {
                if (BuffService.GetBuffInstance("WeaponPoisoningBuff") is GameCharacter.Buff.PoisoningBuff buff)
                {
                    // Poison damage is a share of the weapon's base attack: a base attack of 20
                    // with a value of 0.1 gives 2. The buff is added only when the instance is a
                    // PoisoningBuff.
                    buff.damage = _weaponBehaviour.WeaponData.BaseAtk *  BuffService.GetPoisonDamagePercentOfWeapon();
                    // Enum ToString yields the member name, so the source is recorded as "Player".
                    buff.BuffSource= MemberType.Player.ToString();
                    pfb.WithBuff(buff);
                }
            }

            if (_weaponBehaviour.WithParalyzedEffect)
            {
                var buff = BuffService.GetBuffInstance("Paralyzed");
                buff.BuffSource= MemberType.Player.ToString();
                pfb.WithBuff(buff);
            }

            if (_hitCallback != null)
            {
                pfb.OnHitEvent += _hitCallback;
            }

            return projectileRoot;
        }

        public void Reset()
        {
        }

    }
    
    
    /// <summary>
    /// 弹弓行为
    /// </summary>
    public class SlingshotBehaviour : ItemBoundWeaponBehaviour
    {
        [Serializable]
        public class ProjectileConfig
        {
            public string name;
            public AssetReferenceGameObject prefab;
        }
        [SerializeField] private ProjectileConfig[] projectileConfigs;

        private Dictionary<string, AssetReferenceGameObject> _projectileLookUp;
        public Dictionary<string, AssetReferenceGameObject> ProjectileLookUp
        {
            get
            {
                // Built lazily on first access from projectileConfigs; a repeated name makes
                // Dictionary.Add throw.
                if (_projectileLookUp == null)
                {
                    _projectileLookUp=new Dictionary<string, AssetReferenceGameObject>();
                    _projectileLookUp.Clear();
                    foreach (var projectileConfig in projectileConfigs)
                    {
                        _projectileLookUp.Add(projectileConfig.name,projectileConfig.prefab);
                    }
                }

                return _projectileLookUp;
            }
            
        }
        [SerializeField] private float slingshotStoneSpeed = 16f;

        private DirectionProjectileBuilder _directionProjectileBuilder;
        private TargetProjectileBuilder _targetProjectileBuilder;
        protected override void OnAwake()
        {
            base.OnAwake();
            _directionProjectileBuilder = new DirectionProjectileBuilder(this);
            _targetProjectileBuilder = new TargetProjectileBuilder(this);
        }

        public float CalculateBaseDamage(float baseDamage)
        {
            return baseDamage;
        }
        /// <summary>
        /// 天气对武器的抑制系数
        /// </summary>
        public float WeaponWeatherDamageReducedFactor=>WeaponBehaviour.CalculateWeaponWeatherDamageReducedFactor(this.ItemRef.ItemId);
        public float BlindingDurationIncreasedFactor => CalculateBlindingDurationIncreasedFactor(this.ItemRef.GetItemInfo());
        public float AmmoDamageIncreasedFactor => CalculateAmmoDamageIncreasedFactor(this.ItemRef.GetItemInfo());
        
        /// <summary>
        /// The key string matches the enhancement class name, which is what ItemEnhanceOption.Key
        /// returns for that type.
        /// </summary>
        private static float CalculateBlindingDurationIncreasedFactor(ItemInfo item)
        {
            return ItemService.GetWeaponEnhanceFloatValue<BlindingDuration>("BlindingDuration", item);
        }
        
        private float CalculateAmmoDamageIncreasedFactor(ItemInfo item)
        {
            return ItemService.GetWeaponEnhanceFloatValue<IncreaseIronAmmoDamage>("IncreaseIronAmmoDamage", item);
        }

        public GameObject GetProjectile(string projectileId)
        {
            ProjectileLookUp.TryGetValue(projectileId, out var asset);
            // WaitForCompletion blocks until the prefab is loaded and instantiated, so the caller
            // gets the object synchronously.
            return Addressables.InstantiateAsync(asset).WaitForCompletion();
        }

        /// <summary>
        /// 武器的投射物是否带有中毒Buff
        /// </summary>
        public bool WithPoisonDamageEffect => ItemService.CheckWeaponWithPoisonDamageEffect(ItemRef.GetItemInfo());
        
        /// <summary>
        /// 武器的投射物是否带有麻痹Buff
        /// </summary>
        public bool WithParalyzedEffect => ItemService.CheckWeaponWithParalyzedEffect(ItemRef.GetItemInfo());

        /// <summary>
        /// 创建方向型的投射物
        /// </summary>
        public void CreateDirectionProjectile(string projectileId,Vector3 spawnPos, Vector3 direction, Action<IAttackTarget,Vector3> hitCallback)
        {
            // Nothing is returned; the projectile is already flying when Build finishes.
            _directionProjectileBuilder
                .WithBasic(projectileId, spawnPos, direction)
                .WithSpeed(slingshotStoneSpeed)
                .WithHitCallback(hitCallback)
                .Build();
        }

        /// <summary>
        /// 创建指定目标的投射物
        /// </summary>
        public GameObject CreateTargetProjectile(string projectileId,Vector3 originPos, GameObject hitTarget, Transform trackTarget, Vector3 offset,Action<IAttackTarget,Vector3> hitCallback)
        {
            return _targetProjectileBuilder
                .WithBasic(projectileId, originPos, hitTarget, trackTarget, offset)
                .WithSpeed(slingshotStoneSpeed)
                .WithHitCallback(hitCallback)
                .Build();
        }
    }
}
