/*
 * Hurt box component for an object that takes hits, answering aim, durability and attack-filter
 * queries. It can own several HurtBoxTarget boxes registered through AddHitBox, or fall back to a
 * single BoxCollider; ClosestPoint and SetDetectorActive choose between them by the same rule.
 * Durability is read through the GetMaxHp and GetCurrentHp delegates that the owner assigns. Aim
 * start and cancel are forwarded to a DurableIndicator on the parent, which shows or hides the
 * bar. IgnoreAtkFrom filters out the attacker types listed in _ignoreAttacker.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using SF;

namespace Undying
{
    public class AttackDetector : MonoBehaviour, IHurtBoxOld, IHurtBox, IAimTarget, IExistable, global::IDurableSource
    {
        /// <summary>
        /// Supplied by the owner; until both delegates are set, DurableValue reports 0.
        /// </summary>
        public Func<float> GetMaxHp;
        public Func<float> GetCurrentHp;

        [Header("NotUsing")]
        [SerializeField] private global::FXHandlerBase fxHandler;

        [SerializeField] private AttackTargetType attackTargetType = AttackTargetType.None;
        [SerializeField] private int hitCostEndurence = 5;
        [SerializeField] private AtkTargetHeight atkTargetHeight;


        [Header("Create Sound")] [SerializeField]
        private float _radius = 1f;

        [SerializeField] private int _initHate = 70;
        public BoxCollider _boxCollider;

        [Header("Main")]
        public bool _detectorActive = true;

        /// <summary>
        /// While this list is empty, the single _boxCollider serves as the hit volume.
        /// </summary>
        private List<HurtBoxTarget> list_hitBoxs = new List<HurtBoxTarget>();

        [Header("AimPos")] private Transform trans_Head;
        private Transform trans_Base;

        [SerializeField] private UnityEvent<GameObject> onAttackUnityEvent;
        [SerializeField] private UnityEvent<GameObject, float> onAttackUnityEventWithAttacker;

        [SerializeField] private AttackTargetType _atkTargetType;
        [SerializeField] private List<AttackerType> _ignoreAttacker;
        public Action OnAimEvent;
        public Action OnAimCancelEvent;

        public Vector3 GetAimTrianglePosition =>
            GetAimHeadPosition + new Vector3(0, 0.5f, 0);

        public Transform Transform => transform;

        public int AimPriority => -1;

        public void OnBeAimed() {
            OnManualShowDurableBar(true);
            OnAimEvent?.Invoke();
        }

        public void OnAimedUpdate() { }

        public void OnBeAimedCancel() {
            OnManualShowDurableBar(false);
            OnAimCancelEvent?.Invoke();
        }


        public bool Aimable {
            get {
                // Unity's overloaded equality reports a destroyed component as null, so a detector
                // destroyed while still referenced as an aim target reads as not aimable instead
                // of throwing on the checks below.
                if (this == null) {
                    return false;
                }

                if (!enabled) {
                    return false;
                }

                if (!gameObject.activeInHierarchy) {
                    return false;
                }

                return true;
            }
        }

        public Vector3 GetAimBodyPosition => AimPosition(false);
        public Vector3 GetAimHeadPosition => AimPosition(true);
        public GameObject Entity => gameObject;
        public float DurableValue
        {
            get
            {
                if (GetMaxHp == null || GetCurrentHp == null) {
                    return 0;
                }

                // Fraction of health left: 40 of 160 gives 0.25.
                return GetCurrentHp() / GetMaxHp();
            }
        }
        public event Action OnDurableValueChange;

        public event Action<bool> OnManualShowDurable;

        public bool DurableValueDirty { get; set; } = false;

        private void Start() {
            // Needs a parent transform, because the indicator is looked up on it. When the parent
            // has no indicator, aiming raises the show event with no listener.
            var durableBar = transform.parent.GetComponent<DurableIndicator>();
            
            if (durableBar != null) {
                OnManualShowDurable += durableBar.OnManualShow;
            }
        }
        
        public void OnManualShowDurableBar(bool enable) {
            OnManualShowDurable?.Invoke(enable);
        }

        /// <summary>
        /// Hit response: it notifies listeners with the attacker and the damage, and signals the
        /// durable bar to refresh. It then places a sound target of _radius at this position and
        /// spawns an impact effect at the hit point.
        /// </summary>
        private void OnMeleeOrRangeAttack(GameObject attacker, Vector3 hitPoint, float damage) {
            onAttackUnityEvent?.Invoke(attacker);
            onAttackUnityEventWithAttacker?.Invoke(attacker, damage);

            OnDurableValueChange?.Invoke();
            var soundTarget =
                SAssetsManager.Instance.Instantiate("SearchTargetController.prefab").GetComponent<SearchTargetController>();
            var tran = soundTarget.transform;
            tran.position = this.transform.position;
            soundTarget.SetAsSound().SetSoundRadius(_radius).SetSoundHolder(tran);

            fxHandler.Spawn("P_WoodImpact", hitPoint);
        }


        /// <summary>
        /// Head and base transforms fall back to this object's transform when they are read unset,
        /// so both aim points equal the detector's position until SetAimPosition supplies real
        /// transforms.
        /// </summary>
        public Vector3 AimPosition(bool aimHead = false) {
            if (aimHead) {
                if (trans_Head == null) {
                    trans_Head = this.transform;
                }

                return trans_Head.position;
            }

            if (trans_Base == null) {
                trans_Base = this.transform;
            }

            return trans_Base.position;
        }

        public Vector3 ClosestPoint(Vector3 pos) {
            // When hit boxes are registered, only the first one is queried. Otherwise the box
            // collider is used, or the bare position if there is no collider either.
            if (list_hitBoxs == null || list_hitBoxs.Count == 0) {
                if (_boxCollider != null) {
                    return _boxCollider.ClosestPoint(pos);
                }

                return this.transform.position;
            }

            return list_hitBoxs[0].ClosestPoint(pos);
        }

        public void AddHitBox(HurtBoxTarget newHurtBox) {
            list_hitBoxs.Add(newHurtBox);
        }

        public bool IgnoreAtkFrom(AttackerType atkerType) {
            // A linear scan. Duplicate entries, which SetIgnorePlayerAtk can add, do not change
            // the answer.
            for (int i = 0; i < _ignoreAttacker.Count; i++) {
                if (atkerType == _ignoreAttacker[i]) {
                    return true;
                }
            }

            return false;
        }

        public void InitAttackTarget(AttackTargetType targetType) {
            this._atkTargetType = targetType;
        }

        public void SetAimPosition(Transform headTran, Transform baseTran) {
            this.trans_Head = headTran;
            this.trans_Base = baseTran;
        }

        /// <summary>
        /// Replaces the list with the six attacker types named here, so none of them can hit until
        /// entries are removed again.
        /// </summary>
        public void SetAllAtkIgnore() {
            _ignoreAttacker.Clear();
            _ignoreAttacker.Add(AttackerType.Unknown);
            _ignoreAttacker.Add(AttackerType.Zombie);
            _ignoreAttacker.Add(AttackerType.Plant);
            _ignoreAttacker.Add(AttackerType.Cody);
            _ignoreAttacker.Add(AttackerType.Boss);
            _ignoreAttacker.Add(AttackerType.Spider);
        }

        /// <summary>
        /// List.Remove drops only one occurrence. Two calls with true therefore need two calls with
        /// false before these attackers can hit again.
        /// </summary>
        public void SetIgnorePlayerAtk(bool ignore) {
            if (ignore) {
                _ignoreAttacker.Add(AttackerType.Cody);
                _ignoreAttacker.Add(AttackerType.Spider);
            } else {
                _ignoreAttacker.Remove(AttackerType.Cody);
                _ignoreAttacker.Remove(AttackerType.Spider);
            }
        }

        /// <summary>
        /// Toggles whichever hit volume is in use, by the same rule as ClosestPoint, then toggles
        /// the component itself. A disabled component also makes Aimable false.
        /// </summary>
        public void SetDetectorActive(bool active) {
            _detectorActive = active;
            if (list_hitBoxs.Count == 0) {
                if (_boxCollider != null) {
                    _boxCollider.enabled = _detectorActive;
                }
            } else {
                for (int i = 0; i < list_hitBoxs.Count; i++) {
                    list_hitBoxs[i].EnableCol(_detectorActive);
                }
            }

            this.enabled = _detectorActive;
        }

        public void SetDetectorSize(float x, float y, float z) {
            SetDetectorSize(new Vector3(x, y, z));
        }

        public void SetDetectorSize(Vector3 size) {
            // Only the fallback box collider is resized; registered hit boxes keep their own size.
            if (_boxCollider == null) {
                return;
            }

            _boxCollider.size = size;
        }

        public bool IsDetectorActive() {
            return _detectorActive;
        }

        AttackDetector IHurtBoxOld.GetDetector => this;

        public UnityEngine.Vector3 Position => base.transform.position;
        public IHurtBoxOwner Owner { get; set; }
        public AttackTargetType AtkTargetType => _atkTargetType;
        public Transform HeadTransform => transform;
        public Transform FootTransform => transform;
    }
}
