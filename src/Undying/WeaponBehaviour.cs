/*
 * Base behaviour for a weapon. It holds the WeaponData that supplies damage, push-back and effect
 * values, shows its renderers only briefly after each RequestVisible, and turns hurt-box contacts
 * into OnHitTargetEvent calls. Awake allocates the buffers; OnStart collects the child
 * MeshRenderers, optionally initialises from a database id and hides the weapon. Between
 * AttackStart and AttackEnd each target is reported at most once: OnHurtBoxFirstHit queues the
 * hits and Update delivers them. Derived classes override the enhancement factor properties, which
 * default to 0.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Undying.Service;
using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// 武器行为
    /// </summary>
    public abstract class WeaponBehaviour : EquipmentInstance, IAim, IDamageSource
    {
        [SerializeField] private bool autoInit;
        [SerializeField] private string initWeaponId;
        [SerializeField] private bool tempDisableDamage;
        [SerializeField] private bool disableAutoControlVisible;
        [SerializeField] protected bool debug;
        /// <summary>
        /// Stays true unless Init sees the ShowShield animation type.
        /// </summary>
        private bool _visibleWhenAttack = true;

        protected HashSet<int> _ignoreLayer = new HashSet<int>();


        protected LayerMask _hurtBoxLayerMask;
        protected HashSet<IHurtBox> _hurtBoxes;
        private HashSet<IAttackTarget> _hurtTargets;
        private MeshRenderer[] _renderers;
        protected RaycastHit[] _result;
        protected WeaponData _weaponData;
        private bool _visible;
        private Cooldown _setInvisibleCooldown;
        /// <summary>
        /// Hits waiting to be raised as OnHitTargetEvent on the next Update, each paired with the
        /// closest point on the hurt box.
        /// </summary>
        private readonly Queue<(IAttackTarget, Vector3)> _messageQueue = new Queue<(IAttackTarget, Vector3)>();
        private GameObject _owner;
        /// <summary>
        /// Set by SetPushPower; once it is set, PushBackForce returns _pushBackForce instead of the
        /// weapon data value.
        /// </summary>
        private bool _overridePushBackForce;
        private int _pushBackForce;

        public event Action<IAttackTarget, Vector3> OnHitTargetEvent;

        public float AttackDamage
        {
            get
            {
                // tempDisableDamage forces 0 damage; otherwise this is the base attack from weapon
                // data, which must already be set.
                if (tempDisableDamage)
                {
                    return 0;
                }

                return _weaponData.BaseAtk;
            }
        }

        public float PushBackForce
        {
            get
            {
                if (_overridePushBackForce)
                {
                    return _pushBackForce;
                }

                // Without an override, a weapon that has no data yet gives a push-back force of 0.
                return _weaponData is null ? 0 : _weaponData.PushBackForce;
            }
        }

        /// <summary>
        /// These read _weaponData without a null check, so Init or SetWeaponData must have run
        /// first.
        /// </summary>
        public float PauseTime => _weaponData.Pause;
        public AttackEffectType AttackEffectType => _weaponData.AttackEffectType;
        public bool AffectedByRain => _weaponData.AffectedByRain;
        public WeaponData WeaponData => _weaponData;


        public virtual float WeatherDamageReducedFactor => 0;

        public virtual float SharpWeaponDamageIncreasedFactor => 0;

        public virtual float CriticalDamageIncreasedFactorToZombie => 0;

        public virtual float CriticalDamageIncreasedFactor => 0;

        public virtual float ExecutionDamageIncreasedFactor => 0;

        public virtual float FinalComboAttackDamageIncreasedFactor => 0;

        public virtual float WeaponEnhanceHitBackForceFactorToZombie => 0;
        public virtual float AttackDownDamageIncreasedFactor => 0;

        public GameObject Owner => _owner;

        public virtual bool Slice => false;
        public virtual float SliceTriggerProbability => 0;

        public bool VisibleWhenAttack => _visibleWhenAttack;

        /// <summary>
        /// Reads only the first renderer, so OnStart must have found at least one MeshRenderer.
        /// </summary>
        public bool Visible => _renderers[0].enabled;

        public event Action OnEnduranceChanged;

        #region 命令

        private void Awake()
        {
            OnAwake();
        }

        protected virtual void OnAwake()
        {
            // Fixed buffer of 16 raycast results, allocated once per instance.
            _result = new RaycastHit[16];
            _hurtTargets = new HashSet<IAttackTarget>();
            // Each RequestVisible keeps the weapon shown for this 0.1-second cooldown.
            _setInvisibleCooldown = new Cooldown(0.1f);
            // Layers searched for hurt boxes; a name that is not a defined layer adds no bit to
            // the mask.
            _hurtBoxLayerMask = LayerMask.GetMask(
                "Default", "Actor", "Enemy", "PlayerDetect");
            _hurtBoxes = new HashSet<IHurtBox>();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Until this runs, SetRendererEnable and the hide step in FixedUpdate skip the
            // renderers.
            _renderers = GetComponentsInChildren<MeshRenderer>();
            if (autoInit)
            {
                // autoInit uses initWeaponId from the inspector instead of waiting for a derived
                // class such as ItemBoundWeaponBehaviour to call Bind.
                Init(SingletonData.WeaponDatabase.GetData(initWeaponId));
            }

            if (!disableAutoControlVisible)
            {
                // Unless disabled, the weapon starts hidden and is shown only through
                // RequestVisible.
                _visible = false;
                SetRendererEnable(false);
            }
        }

        protected virtual void Update()
        {
            // Drains every queued hit so that listeners run here, in the order the hits were
            // recorded.
            while (_messageQueue.Count > 0)
            {
                var hit = _messageQueue.Dequeue();
                OnHitTargetEvent?.Invoke(hit.Item1, hit.Item2);
            }
        }

        protected virtual void FixedUpdate()
        {
            // Once OverTime, advanced by the fixed step, reports that the cooldown restarted by
            // RequestVisible has run out, the renderers are hidden again. The weapon therefore
            // stays shown only while RequestVisible keeps being called.
            if (_visible && _setInvisibleCooldown.OverTime(Time.fixedDeltaTime))
            {
                _visible = false;
                if (_renderers is null || _renderers.Length is 0)
                {
                    return;
                }

                foreach (var renderer in _renderers)
                {
                    renderer.enabled = false;
                }
            }
        }

        #endregion

        protected virtual void Init(WeaponData weaponData)
        {
            _weaponData = weaponData;
            // Shield-type weapons are marked as not visible while attacking.
            _visibleWhenAttack = _weaponData.AnimaType != WeaponAnimaType.ShowShield;
        }

        public void SetOwner(GameObject owner)
        {
            _owner = owner;
        }

        public void SetWeaponData(WeaponData weaponData)
        {
            // Unlike Init, this replaces the data without updating VisibleWhenAttack.
            _weaponData = weaponData;
        }

        public void AddIgnoreLayer(int layer)
        {
            _ignoreLayer.Add(layer);
        }

        protected void SetLowEnduranceEffect(bool isShow)
        {
            // Uses the first child MeshRenderer and toggles a shader float on its third material;
            // renderers with fewer than three materials are left alone.
            MeshRenderer mesh = GetComponentInChildren<MeshRenderer>();
            if (mesh != null)
            {
                List<Material> material = new List<Material>();
                mesh.GetMaterials(material);
                if (material.Count >= 3)
                {
                    material[2].SetFloat("Boolean_FE4C0435", isShow ? 1 : 0);
                }
            }
        }


        public void AimBegin()
        {
        }

        public void AimEnd()
        {
        }


        public virtual void AttackStart()
        {
            if (debug)
            {
                Debug.Log(gameObject.name + " AttackStart");
            }

            // Clearing both sets at the start and at the end of an attack lets each target be hit
            // once per attack.
            _hurtBoxes.Clear();
            _hurtTargets.Clear();
        }

        public virtual void AttackEnd()
        {
            if (debug)
            {
                Debug.Log(gameObject.name + " AttackEnd");
            }

            _hurtBoxes.Clear();
            _hurtTargets.Clear();
        }


        public void RequestVisible()
        {
            _visible = true;
            // Restarting the cooldown on every call extends the visible period.
            _setInvisibleCooldown.EnterCooldown();
            SetRendererEnable(true);
        }

        private void SetRendererEnable(bool enable)
        {
            if (_renderers is null || _renderers.Length is 0)
            {
                return;
            }

            foreach (var renderer in _renderers)
            {
                renderer.enabled = enable;
            }
        }

        protected void OnHurtBoxFirstHit(IHurtBox hurtBox)
        {
            // A contact is ignored when the hurt box owner is inactive, when it is this weapon's
            // own owner, when it cannot be attacked, or when it was already hit during this
            // attack.
            if (!hurtBox.Owner.IsActive)
            {
                return;
            }
            IAttackTarget target = null;
            if (hurtBox.Owner is IAttackTarget attackTarget)
            {
                target = attackTarget;
            }

            if (_owner != null &&
                _owner.TryGetComponent(out IAttackTarget owner) && target == owner)
            {
                //自己
                return;
            }

            if (target is not null && target.CanBeAttack)
            {
                // HashSet.Add returns false for a repeat target, so only the first contact with
                // that target is queued.
                if (_hurtTargets.Add(target))
                {
                    if (debug)
                    {
                        Debug.Log(string.Format("{0} HitTarget {1}", gameObject.name, target));
                    }

                    // The queued point is the point on the hurt box closest to the weapon's
                    // position.
                    _messageQueue.Enqueue((target, hurtBox.ClosestPoint(transform.position)));
                }
            }
        }


        public virtual bool CheckAttackCondition()
        {
            return true;
        }


        protected void CallOnEnduranceChanged()
        {
            OnEnduranceChanged?.Invoke();
        }


        protected static float CalculateWeaponWeatherDamageReducedFactor(string itemId)
        {
            var value = 0f;
            // Example: a weapon affected by rain returns the shared rain multiplier, and any other
            // weapon returns 0.
            if (ItemService.CheckWeaponAffectedByRain(itemId))
            {
                value = SingletonData.WeaponDamageMultiplierWhenRaining.Value;
            }

            return value;
        }

        public void SetPushPower(int value)
        {
            _pushBackForce = value;
            _overridePushBackForce = true;
        }
    }
}
