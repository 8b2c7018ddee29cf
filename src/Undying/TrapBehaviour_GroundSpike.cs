/*
 * Runs a placed trap that damages targets instead of holding them. An attackable, non-friendly
 * target on the target layers starts a coroutine that waits triggeredDelay seconds and scales the
 * attached ITriggerAttack by the item's upgrade factors. The coroutine then fires the attack and
 * spends endurance according to costEndurenceType. ByAttack lowers endurance and invokes onBroken
 * when it reaches zero. ByAttackOnce destroys the object about 0.1 seconds after the hit.
 * triggerOnce limits the trap to a single activation. Picking the trap up moves its item into the
 * player's inventory, and a partial pickup leaves the rest on the trap.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Undying.Actor;
using Undying.Animal;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Events;

namespace Undying
{
    public class TrapBehaviour_GroundSpike : MonoActorBehaviour<Trap>, IPlacementInstance, IInteractTarget, IPickable, IAttacker
    {

        #region 配置
        [Header("配置")]
        [SerializeField] private LayerMask targetLayerMask;
        /// <summary>
        /// Seconds between an accepted contact and the hit.
        /// </summary>
        [SerializeField] float triggeredDelay = 0.3f;
        [SerializeField] private PlacementItemCostEndurenceType costEndurenceType;
        /// <summary>
        /// Endurance removed per hit when costEndurenceType is ByAttack.
        /// </summary>
        [SerializeField] private float costEndurence;
        [SerializeField] private bool triggerOnce = false;
        /// <summary>
        /// Invoked when endurance reaches zero, either on Bind or after a hit.
        /// </summary>
        [SerializeField] private UnityEvent onBroken;
        /// <summary>
        /// Set on the first accepted contact, and only read when triggerOnce is on.
        /// </summary>
        bool triggered = false;
        #endregion

        #region 数据
        private Trap _trap;
        /// <summary>
        /// Attack component on the same object, found in Awake. All damage is delivered through it.
        /// </summary>
        private ITriggerAttack trigger;
        #endregion

        #region IPickable接口
        public bool Picked => false;
        public bool Picking { get; set; }
        public bool PickCostAP => false;
        public PickAnimationType AnimationType => PickAnimationType.Pickup;
        public Transform Anchor => transform;
        public bool CanBePick => true;
        public bool ForceGoToAnchor => false;
        public GameObject Entity => gameObject;

        public bool OnPick(IWorker picker)
        {
            if (picker is IPlayer player)
            {
                InventoryService.ReceiveInventoryItemAsMuchAsPossible(this._trap.trapItem, out var notReceiveItem);

                if (notReceiveItem.Equals(this._trap.trapItem))
                {
                    DialogueService.ShowBagFullBubble(player.GetMemberType());
                }
                else if (notReceiveItem.Equals(ItemInfo.Null))
                {
                    PutAway();
                }
                else
                {
                    this._trap.trapItem = notReceiveItem;
                }
                return true;
            }
            return false;
        }

        public bool AffectedBySymptom => true;
        public ItemInfo Item => _trap.trapItem;
        public string InteractId => "InteractData_Common_Pick";
        public bool CanBePickedByNpc => false;
        #endregion

        public override void Bind(Trap actor)
        {
            this._trap = actor;
            // A record saved with zero endurance shows the broken state again as soon as it is
            // bound.
            if (_trap.trapItem.endurance == 0f)
            {
                this.onBroken?.Invoke();
            }
        }

        public override Trap Get_NewActor()
        {
            return new Trap
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                trapItem = ItemInfo.Null
            };
        }
        public event Action BeforeDestroy;
        public void SetItem(ItemInfo item, Vector3 pos)
        {
            this._trap.trapItem = item;
        }


        public void PutAway()
        {
            BeforeDestroy?.Invoke();
            Destroy(gameObject);
        }

        public void Placed()
        {
        }

        #region IInteractTarget接口
        public bool Available => true;

        public float InteractDistance => 10;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }


        #endregion

        #region IAttacker接口

        public void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo)
        {

        }

        public void HandleAttack(IAttackDamage damage)
        {

        }

        /// <summary>
        /// A get-only property with no initializer, so it always returns null.
        /// </summary>
        public string GetAttackerId { get; }
        public AttackerType GetAttackerType => AttackerType.Environment;

        public Transform GetTransform() => transform;

        #endregion

        public ItemInfo PlacementItem => _trap.trapItem;

        void Awake()
        {
            TryGetComponent(out trigger);
            this.triggered = false;
        }

        void Start()
        {
            SoundService.PlaySFX3DOneShot("event:/SFX/Weapons/Trap_Setup", transform.position);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Under ByAttack, a trap with no endurance left ignores contacts. The other cost types
            // do not check endurance here.
            if (costEndurenceType == PlacementItemCostEndurenceType.ByAttack && this._trap.trapItem.endurance <= 0) return;
            if (this.triggered && this.triggerOnce) return;
            if ((this.targetLayerMask.value & 1 << other.gameObject.layer) == 0) return;
            other.TryGetComponent(out IAttackTarget attackTarget);
            if (attackTarget == null) return;
            if (attackTarget is NPCController npc)
            {
                if (NPCService.CheckIsFriendNpc(npc)) return;
            }
            // triggered is set at contact time rather than at the hit, so with triggerOnce a
            // second contact during the delay is already ignored. The event also fires at contact,
            // before any damage.
            StartCoroutine(IE_TriggerAtk(triggeredDelay, attackTarget));
            EventService.TriggerTrapTriggeredEvent();
            this.triggered = true;
        }

        private async void CostEndurence()
        {
            switch (costEndurenceType)
            {
                case PlacementItemCostEndurenceType.ByAttack:
                    var tempEndurance = this._trap.trapItem.endurance;
                    tempEndurance -= costEndurence;
                    // Endurance stays within 0..100. For example, 30 minus a cost of 12 gives 18,
                    // and 5 minus 12 clamps to 0, which invokes onBroken.
                    tempEndurance = Mathf.Clamp(tempEndurance, 0, 100f);
                    this._trap.trapItem.endurance = tempEndurance;
                    if (_trap.trapItem.endurance == 0f)
                    {
                        this.onBroken?.Invoke();
                    }
                    break;
                case PlacementItemCostEndurenceType.ByAttackOnce:
                    // Yields once per frame and adds up frame times until about 0.1 seconds have
                    // passed, then removes the trap.
                    for (var i = 0f; i < 0.1f; i += Time.deltaTime)
                        await Task.Yield();
                    BeforeDestroy?.Invoke();
                    Destroy(this.gameObject);
                    break;

            }
        }

        private IEnumerator IE_TriggerAtk(float time, IAttackTarget attackTarget)
        {
            yield return new WaitForSeconds(time);
            // Base damage is 100, and it originates at the trap's position.
            var damage = new AttackDamage(this, transform.position, 100);
            damage.SetAttackTarget(attackTarget);
            // Each multiplier is 1 plus the item's upgrade factor. A factor of 0.2 scales the
            // value by 1.2, and a factor of 0 leaves it unchanged.
            var extraBaseDamage = 1 + ItemService.CalculateSharpWeaponIncreasedDamageFactor(this.Item);
            var extraBasePow = 1 + ItemService.CalculateOscillationIncreasedRadiusFactor(this.Item);
            var extraBaseDur = 1 + ItemService.CalculateSlowDownDurationIncreasedFactor(this.Item);
            // Only the trigger subtypes listed here take multipliers. The single-target one gets
            // damage and slow-down duration, and the explosion gets damage and radius.
            if (trigger is TriggerAtk_Single singleTrigger)
            {
                singleTrigger.SetDamageMultiplier(extraBaseDamage);
                singleTrigger.SetSlowDownDurationMultiplier(extraBaseDur);
            }

            if (trigger is TriggerAtk_Explosion explosionTrigger)
            {
                explosionTrigger.SetDamageMultiplier(extraBaseDamage);
                explosionTrigger.SetRadiusMultiplier(extraBasePow);
            }

            trigger.TriggerAttack(damage);
            // Endurance is spent only after the attack has been fired.
            CostEndurence();
        }
    }
}
