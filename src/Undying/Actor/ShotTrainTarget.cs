/*
 * Models a target that is shot until it breaks and can then be repaired. ShotTrainTarget stores
 * hp, the materials returned on breaking and a name term. The behaviour implements attack, aim,
 * durability, repair and study interfaces over that data. Each hit removes damagePerHit, clamped
 * to the range 0 to maxHp, and reaching zero fires onBroken and turns the hit box off. OnFixed
 * restores maxHp, re-enables the hit box and shows an effect. Bind copies materials, anchor
 * position and name term into the data, then waits for a durability listener before raising
 * OnDurableValueChange once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
namespace Undying.Actor
{
    [Serializable]
    public class ShotTrainTarget : GameActor, IFacility
    {
        public float hp;
        public ItemInfo[] returnMaterialsWhenBroken;
        public string facilityNameTerm;
        public bool Breakable => true;
        public ItemInfo[] ReturnMaterialsWhenBroken => returnMaterialsWhenBroken;
        public bool Fine => hp > 0;
        public string FacilityNameTerm => facilityNameTerm;
        public void Break() { hp = 0; }
    }
    public class ShotTrainTargetBehaviour : MonoActorBehaviour<ShotTrainTarget>, IInteractTarget,
        IAttackTarget, IExistable, IFixableObjectBehaviour, IDurableSource, IProgressReader,
        IStudyTarget, IDestructible, IAimTarget
    {
        [SerializeField] private Transform anchor;
        [SerializeField] private UnityEvent onBeAttacked;
        [SerializeField] private UnityEvent onBroken;
        [SerializeField] private UnityEvent onFixed;
        [SerializeField] private UnityEvent onBind;
        [SerializeField] private ItemMaterial[] returnMaterialsWhenBroken;
        [SerializeField] private Transform shootAnchor;
        [SerializeField] private Transform studyAnchor;
        [SerializeField] private Collider hitBox;
        [SerializeField] private float destroyExp;
        [SerializeField] private int maxHp = 100;
        /// <summary>
        /// With the defaults of 100 hp and 40 damage, hp goes 100, 60, 20, then clamps to 0 on the
        /// third hit.
        /// </summary>
        [SerializeField] private int damagePerHit = 40;
        [SerializeField] private ItemDescription fixMaterial = new()
        {
            ItemId = "Item_Material_Wood_T01", Count = 1, Endurance = 100f
        };
        /// <summary>
        /// HasFixed is true while hp is above zero, so repair is offered only for a broken target.
        /// With no data bound, HasFixed is false and the target is offered as well.
        /// </summary>
        public bool Available => !HasFixed;
        public float InteractDistance => 10f;
        public int Priority => 0;
        private string FacilityNameTerm => string.Empty;
        public string GetDialogTitle() => string.Empty;

        public Vector3 GetOperationTipPosition() => transform.position;

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        public Transform HeadTransform => shootAnchor;
        public Transform FootTransform => shootAnchor;
        public AttackTargetType AttackTargetType => AttackTargetType.Generic;
        public int HitCostEndurance => 1;
        public GameObject Entity => gameObject;
        public Vector3 Position => transform.position;
        public bool CanBeAttack => !Destructed;
        public bool NotNeedAbility => true;

        public void OnDamage(IAttackDamage attackDamage)
        { 
            // The clamp keeps hp between 0 and maxHp, so a hit larger than the remaining hp lands
            // exactly on zero for the comparison below.
            _shotTrainTarget.hp = Mathf.Clamp(_shotTrainTarget.hp - damagePerHit, 0, maxHp);
            onBeAttacked?.Invoke();
            OnDurableValueChange?.Invoke();
            if (_shotTrainTarget.hp == 0)
            {
                // This branch runs on every hit that leaves hp at zero, including a hit delivered
                // to a target that is already broken.
                onBroken.Invoke();
                RefreshHitBox();
            }
        }
        
        public void SetWeakPoint(bool weakPointFlag, bool fade = false) { }
        public bool WithWeakPoint => false;
        public bool HasFixed => _shotTrainTarget is null ? false : _shotTrainTarget.hp > 0;
        public Transform Anchor => anchor;
        public string GetDescription() => string.Empty;

        /// <summary>
        /// Builds a new one-entry array from fixMaterial on every read. Only id and count are kept;
        /// the serialized endurance is not carried over.
        /// </summary>
        public ItemMaterial[] ItemRequirement => new[] {fixMaterial}.Select(x => new ItemMaterial(x.ItemId, x.Count)).ToArray();
        public GameObject GameObject => gameObject;

        public bool AnlingCanFix => true;
        public string FixInteractId => "InteractData_Repair_BackYardTarget";

        public string RemoveFixInteractId => string.Empty;

        public void OnFixed()
        {
            _shotTrainTarget.hp = maxHp;
            onFixed?.Invoke();
            RefreshHitBox();
            OnDurableValueChange?.Invoke();
            FXService.CreateAnyFX("VFX_Gameplay_BuildingUpgradeSuccessv2", transform.position, null);
        }

        public bool CanRemoveFix => false;

        public ItemMaterial[] RemoveFixOutput => Array.Empty<ItemMaterial>();

        public void OnRemoveFix()
        {
            throw new NotImplementedException();
        }

        public bool GetFixInteractNameTermByInteractId => true;

        public string FixInteractNameTerm => string.Empty;

        public bool PopupWindow => false;

        private ShotTrainTarget _shotTrainTarget;

        /// <summary>
        /// As an async void method, Bind returns to its caller at the first Task.Yield. The loop
        /// then polls until some listener subscribes to OnDurableValueChange, so that first
        /// listener receives the initial value.
        /// </summary>
        public override async void Bind(ShotTrainTarget actor)
        {
            _shotTrainTarget = actor;
                
            _shotTrainTarget.returnMaterialsWhenBroken = returnMaterialsWhenBroken.Select(x =>
                ItemService.CreateItemInfo(x.itemId, x.count)).ToArray();
            // Anchor must be assigned, because its position is copied into the actor data here.
            _shotTrainTarget.Position = Anchor.position;
            _shotTrainTarget.facilityNameTerm = FacilityNameTerm;
            onBind?.Invoke();
            RefreshHitBox();
            while (OnDurableValueChange == null)
                await Task.Yield();
            OnDurableValueChange();
        }

        private void RefreshHitBox()
        {
            // The null-forgiving operator only silences the compiler. The data must still be
            // bound, which Bind does before its first call.
            if (hitBox != null)
                hitBox.enabled = _shotTrainTarget!.hp > 0;
        }

        public override ShotTrainTarget Get_NewActor()
        {
            return new ShotTrainTarget
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                hp = maxHp
            };
        }

        /// <summary>
        /// Hp is a float, so this is float division: 60 hp with a maxHp of 100 gives 0.6.
        /// </summary>
        public float DurableValue => Hp / maxHp;
        public event Action OnDurableValueChange;
        public event Action<bool> OnManualShowDurable;
        public bool DurableValueDirty { get; set; }

        public float _Progress { get; set; }
        public Transform StudyAnchor => studyAnchor ? studyAnchor : transform;
        /// <summary>
        /// Compares with exactly zero, the value that OnDamage's clamp produces when the target
        /// breaks.
        /// </summary>
        public bool Destructed => Hp == 0f;
        public float DestroyExp => destroyExp;
        public bool CanBeAttackWhenDestructed => false;
        public Vector3 GetAimHeadPosition => transform.position;
        public Vector3 GetAimBodyPosition => transform.position;
        /// <summary>
        /// The aim marker sits half a unit above the shoot anchor.
        /// </summary>
        public Vector3 GetAimTrianglePosition => shootAnchor.position + new Vector3(0, 0.5f, 0);
        public Transform Transform => transform;
        public int AimPriority => 0;
        public void OnBeAimed() { }
        public void OnAimedUpdate() { }
        public void OnBeAimedCancel() { }
        public bool Aimable => true;
        public bool ManualAimEnable => true;
        public bool AutoAimEnable => true;
        public AtkTargetHeight GetAtkTargetHeight => AtkTargetHeight.Ground;

        public float Hp => _shotTrainTarget.hp;
    }
}
