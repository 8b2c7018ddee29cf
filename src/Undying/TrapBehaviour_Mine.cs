/*
 * Runs a placed mine that is bound to its saved Trap data. It counts down for ten seconds, arms,
 * and explodes when a non-friendly attack target on the configured layers enters its trigger. The
 * explosion is handed to an attack trigger component on the same object, with multipliers taken
 * from the trap item's enhancements. Endurance or use count is then spent, and the mine may switch
 * to a broken model or be destroyed. Until it has exploded it keeps emitting beep sounds and
 * visuals, and a player can pick it back into the inventory, which removes it once fully stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.HFSM;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Undying {
   public class TrapBehaviour_Mine : MonoActorBehaviour<Trap>, IPlacementInstance, IInteractTarget, IPickable, IAttacker {
      
      
      [Header("配置")]
      [SerializeField] private LayerMask targetLayerMask;
      [FormerlySerializedAs("costEndurenceType")]
      [SerializeField] private PlacementItemCostEndurenceType costEnduranceType;
      [FormerlySerializedAs("costEndurence")] 
      [SerializeField] private float costEndurance;
      [SerializeField] private Collider triggerCollider;
      [SerializeField] private bool triggerOnce;
      [SerializeField] private ItemMaterial dropItemWhenExplode;
      [SerializeField] private UnityEvent onBroken;
      
      [SerializeField] private SearchTargetController searchTargetController;
      [SerializeField] private GameObject brokenModel;
      [SerializeField] private GameObject unbrokenModel;
      [SerializeField] private float noisyVFXBreakTime = 3f;
      
      /// <summary>
      /// Set on the first explosion; with triggerOnce it blocks every later trigger entry.
      /// </summary>
      private bool triggered;
      private Trap _trap;
      
      
      private ITriggerAttack trigger;
      private StateMachine _stateMachine;
      /// <summary>
      /// Becomes true only when the Active state is entered; the Explode state does nothing without
      /// it.
      /// </summary>
      private bool canExplode;
      /// <summary>
      /// Set by the broken-state methods; it stops the beeping and any further explosion.
      /// </summary>
      private bool exploded;
      /// <summary>
      /// Seconds left until the next beep; it starts at zero, so the first physics step beeps at
      /// once.
      /// </summary>
      private float currentTime;
      
      
      public bool Picked => false;
      public bool Picking { get; set; }
      public PickAnimationType AnimationType => PickAnimationType.Direct;
      public Transform Anchor => transform;
      public bool CanBePick => true;
      public bool ForceGoToAnchor => false;
      
      public GameObject Entity => gameObject;

      public bool OnPick(IWorker picker) {
         // A player takes as much of the trap item as fits. If nothing fits, the bag-full bubble
         // shows; if everything fits, the mine is destroyed; a partial fit leaves the remainder on
         // the trap. Any other picker is refused.
         if (picker is IPlayer player) {
            InventoryService.ReceiveInventoryItemAsMuchAsPossible(_trap.trapItem, out var overflow);
            if(overflow.Equals(_trap.trapItem)) {
               DialogueService.ShowBagFullBubble(player.GetMemberType());
            }
            else if(overflow.Equals(ItemInfo.Null)) {
               PutAway();
            }
            else {
               _trap.trapItem = overflow;
            }
            return true;
         }
         return false;
      }

      public bool AffectedBySymptom => true;
      public ItemInfo Item => _trap.trapItem;
      public string InteractId => "InteractData_Common_Pick";
      
      public override void Bind(Trap actor) {
         _trap = actor;

         // A trap saved as closed is restored straight into the broken state.
         if (_trap.closed) {
            onBroken?.Invoke();
            // The state machine is only built in Start, so the switch to Broken waits until it
            // exists.
            StartCoroutine(WaitStartAndSetAsBrokenState());
         }
      }

      /// <summary>
      /// Fresh trap data starts with an empty item until SetItem stores the placed one.
      /// </summary>
      public override Trap Get_NewActor() {
         return new Trap {
            ActorIdHash = GetActorId(),
            SerializeIdBytes = GetSerializedId(),
            trapItem = ItemInfo.Null,
            
         };
      }
      
      
      public event Action BeforeDestroy;

      public void SetItem(ItemInfo item, Vector3 pos)
      {
         _trap.trapItem = item;
      }

      public void PutAway()
      {
         BeforeDestroy?.Invoke();
         Destroy(gameObject);
      }

      public void Placed()
      {

      }

      public bool Available => true;
      
      public float InteractDistance => 10f;
      public int Priority => 0;
      public string GetDialogTitle() {
         return string.Empty;
      }

      public Vector3 GetOperationTipPosition() {
         return transform.position;
      }

      public bool TryCast<T>(out T target) where T : class {
         target = null;
         return false;
      }

      public void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo) {
        
      }

      public void HandleAttack(IAttackDamage damage) {
        
      }

      public string GetAttackerId { get; }
      public AttackerType GetAttackerType => AttackerType.Systemic;
      public Transform GetTransform() {
         return transform;
      }

      public ItemInfo PlacementItem => _trap.trapItem;
      

      private void Awake() {
         // This is the attack trigger on the same object. If it is absent, an explosion still
         // spends endurance but attacks nothing.
         TryGetComponent(out trigger);
         triggered = false;
         canExplode = false;
      }
      private void Start() {
         StateMachineSetup();
      }

      private void FixedUpdate() {
         // Stepping the machine every physics update drives the countdown timer and all state
         // changes.
         _stateMachine.OnLogic();
         MakeSomeNoisy();
      }

      private void OnTriggerEnter(Collider other) {
         // A mine whose endurance is spent stays inert.
         if (costEnduranceType == PlacementItemCostEndurenceType.Endurance && _trap.trapItem.endurance <= 0)
         {
            return;       
         }

         if (triggered && triggerOnce) {
            return;
         }
         if(!other.TryGetComponent(out IAttackTarget atkTarget)) {
            return;
         }

         if (atkTarget is NPCController npc && NPCService.CheckIsFriendNpc(npc)) {
            return;
         }
         
         // Layer test example: an object on layer 8 matches when bit 256 is set in the mask. An
         // explosion is only requested while Active, so entries during the countdown are ignored.
         if ((targetLayerMask.value & 1 << other.gameObject.layer) != 0 &&
             _stateMachine.ActiveState.name == "Active")
         {
            _stateMachine.RequestStateChange("Explode", true);
         }
      }

      private void MakeSomeNoisy() {
         if (exploded) {
            return;
         }
         
         if (currentTime <= 0) {
            Transform root = transform;
            FXService.CreateAnyFX("VFX_Gameplay_Sound", root.position, root);
            SoundService.PlaySFX3DOneShot("event:/SFX Kim/Weapons/MineBeep", root.position);
            currentTime = noisyVFXBreakTime;
            return;
         }
         // The timer drops by a fixed 0.02 per physics step, so with the default three-second
         // interval the beep repeats about every 150 steps.
         currentTime = currentTime - 0.02f;
      }

      private void StateMachineSetup() {
         _stateMachine = new StateMachine();
         // Countdown turns on the trigger collider and search targets, then moves to Active after
         // ten seconds in this state.
         _stateMachine.AddState("Countdown",
            onEnter: state => {
               searchTargetController.InitSearchTargets(transform, SearchDetectorUserType.Unknown);
               if (triggerCollider) {
                  triggerCollider.enabled = true;
               }
               if (unbrokenModel.activeSelf) {
                  unbrokenModel.GetComponent<TrapMineLightController>().PowerOn();
               }
            },
            onLogic: state => {
               if (state.timer.Elapsed > 10f) {
                  _stateMachine.RequestStateChange("Active", false);
               }
            }
         );
         // Active arms the mine. Leaving it turns the trigger collider off, so no further entries
         // arrive after the switch to Explode.
         _stateMachine.AddState("Active",
            onEnter: state => {
               canExplode = true;
               Transform trans = transform;
               FXService.CreateChargeDoneFX(trans.position, trans);
               if (unbrokenModel.activeSelf) {
                  unbrokenModel.GetComponent<TrapMineLightController>().BlinkFast();
               }
            },
            onExit:state => {
               if (triggerCollider) {
                  triggerCollider.enabled = false;
               }
            });

         _stateMachine.AddState("Explode",
            onEnter: state => {
               if (!canExplode) {
                  return;
               }
               if (exploded) {
                  return;
               }
               triggered = true;
               AttackDamage atkDamage = new AttackDamage(this, transform.position, 100);


               // Each enhancement factor is added to 1, so a factor of 0.5 makes a 1.5 times
               // multiplier and no enhancement leaves 1.
               float sharpExtraDamage = 1f + ItemService.CalculateSharpWeaponIncreasedDamageFactor(Item);
               float oscillationExtraRadius = 1f + ItemService.CalculateOscillationIncreasedRadiusFactor(Item);
               float extraTime = 1f + ItemService.CalculateSlowDownDurationIncreasedFactor(Item);
               
               //根据不同的运作方式来分情况设置伤害系数
               if (trigger is TriggerAtk_Single singleTrigger) {
                  singleTrigger.SetDamageMultiplier(sharpExtraDamage);
                  singleTrigger.SetSlowDownDurationMultiplier(extraTime);
               }

               if (trigger is TriggerAtk_Explosion explosionTrigger) {
                  explosionTrigger.SetAttacker(this);
                  explosionTrigger.SetDamageMultiplier(sharpExtraDamage);
                  explosionTrigger.SetRadiusMultiplier(oscillationExtraRadius);
                  // Any enhancement level above -1 for the body-cutting enhancement sets the slice
                  // probability to 1; otherwise it is 0.
                  explosionTrigger.SetSliceProbability(ItemService.GetItemEnhanceLevel(Item, "ExplodeCutBody") > -1 ? 1 : 0);
               }
               trigger?.TriggerAttack(atkDamage);
               CostEndurance();
               EventService.TriggerTrapTriggeredEvent();
               // An optional configured drop is scattered within a radius of 1 around the mine.
               if (!string.IsNullOrEmpty(dropItemWhenExplode.itemId)) {
                  ItemService.DropItemAtCircleRandom(ItemService.CreateItemInfo(
                     dropItemWhenExplode.ItemId, dropItemWhenExplode.Count), transform.position, 1f);
               }
            });

         _stateMachine.AddState("Broken",
            onEnter: state => {
            });
         _stateMachine.SetStartState("Countdown");
         _stateMachine.Init();
      }

      /// <summary>
      /// Endurance mode subtracts the fixed cost and clamps the result to 0..100; for example, 30
      /// minus 40 gives 0, which fires onBroken. Count mode breaks the mine after a short delay.
      /// </summary>
      private void CostEndurance() {
         switch (costEnduranceType)
         {
            case PlacementItemCostEndurenceType.Endurance:
               var FinalEndurence = _trap.trapItem.endurance;
               FinalEndurence = FinalEndurence - costEndurance;
               FinalEndurence = Mathf.Clamp(FinalEndurence, 0, 100);
               _trap.trapItem.endurance = FinalEndurence;
               if (_trap.trapItem.endurance == 0) {
                  onBroken?.Invoke();
               }
               break;
            case PlacementItemCostEndurenceType.Count:
               StartCoroutine(DestroyCoroutine());
               break;
         }
      }
      
      

      private IEnumerator DestroyCoroutine()
      {
         // Waits about 0.1 seconds of frame time before breaking.
         float t=0;
         while (t<0.1f)
         {
            t += Time.deltaTime;
            yield return null;
         }

         // When the prototype defines a broken variant, the item becomes that variant, so a later
         // pick returns it.
         string brokenId = SingletonData.ItemDatabase.GetPrototype(_trap.trapItem.itemId)._ItemBrokenId;
         if (!string.IsNullOrEmpty(brokenId)) {
            _trap.trapItem.itemId = brokenId;
         }
         
         SetAsBrokenState();
         
      }


      public void SetAsBroken()
      {
         exploded = true;
         brokenModel.SetActive(true);
         unbrokenModel.SetActive(false);
         triggerCollider.enabled = true;
      }

      /// <summary>
      /// Forces the Broken state. With a broken model, the mine stays as scenery with zero
      /// endurance and its collider on; without one it is removed, announcing BeforeDestroy first.
      /// </summary>
      private void SetAsBrokenState()
      {
         _stateMachine.RequestStateChange("Broken", true);
         if(brokenModel != null) {
            exploded = true;
            brokenModel.SetActive(true);
            unbrokenModel.SetActive(false);

            _trap.trapItem.endurance = 0;
            triggerCollider.enabled = true;
         }
         else {
            BeforeDestroy?.Invoke();
            Destroy(gameObject);
         }
      }
      
      private IEnumerator WaitStartAndSetAsBrokenState() {
         yield return new WaitUntil(() => _stateMachine != null);
         SetAsBrokenState();
      }

      private void PrintStates() {
         _stateMachine.PrintStates();
      }
      
      
   }
}
