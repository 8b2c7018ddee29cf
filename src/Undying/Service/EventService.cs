/*
 * Facade over a string-keyed event bus. Trigger, Register and UnRegister forward to delegates
 * assigned elsewhere. Each Trigger* helper fixes an event name and packs its arguments into the
 * object array that listeners receive. When no implementation is assigned, Trigger and UnRegister
 * do nothing and Register logs a warning, so calls made before setup are dropped. Listeners must
 * match the exact name string as well as the order and runtime type of the arguments. Some helpers
 * send enums as ToString() names while others pass the enum value itself.
 */
using System;
using UnityEngine;
using Undying.GameCharacter;
using UnityEngine.Scripting;
using Undying.GameCharacter.Player;
using Undying.Inventory;

namespace Undying.Service
{
    public static class EventService
    {
        public static Action<string, object[]> TriggerImpl;

        public static Action<string, Action<object[]>> RegisterImpl;

        public static Action<string, Action<object[]>> UnregisterImpl;

        /// <summary>
        /// Because args is a params array, a call with no extra arguments passes an empty array
        /// rather than null. Any exception escaping TriggerImpl is caught and logged, so it does
        /// not propagate to whoever raised the event.
        /// </summary>
        public static void Trigger(string eventId, params object[] args)
        {
            if (TriggerImpl == null)
            {
                return;
            }
            
            try
            {
                TriggerImpl(eventId, args);
            }
            catch (Exception _e)
            {
                UnityEngine.Debug.LogException(_e);
            }

        }

        /// <summary>
        /// Logs a warning when unassigned, unlike Trigger and UnRegister, which return silently.
        /// The callback is not queued, so registering before setup loses it.
        /// </summary>
        public static void Register(string eventId, Action<object[]> callback)
        {
            if (RegisterImpl == null)
            {
                Debug.LogWarning("EventService Not Regist");
                return;
            }
            RegisterImpl(eventId, callback);
        }

        public static void UnRegister(string eventId, Action<object[]> callback)
        {
            if (UnregisterImpl == null)
            {
                return;
            }
            UnregisterImpl(eventId, callback);
        }

        /// <summary>
        /// Holds the Bag_Change event name for outside callers. No helper in this class triggers
        /// it.
        /// </summary>
        public static string Bag_Change = "Bag_Change";

        public static void TriggerUseFoodEvent(string itemId, string memberType)
        {
            Trigger("UseFood", itemId, memberType);
        }

        public static void TriggerGetSymptomEvent()
        {
            Trigger("GetSymptom");
        }

        /// <summary>
        /// Both overloads send the same "KillEnemy" name. Listeners therefore receive either an
        /// IDestructible or an ILife as the first argument and must test its type.
        /// </summary>
        public static void TriggerKillEnemyEvent(IDestructible enemy, string weaponId)
        {
            Trigger("KillEnemy", enemy, weaponId);
        }

        public static void TriggerKillEnemyEvent(ILife enemy, string weaponId)
        {
            Trigger("KillEnemy", enemy, weaponId);
        }

        /// <summary>
        /// The sofa game type goes out as its enum name string, not as the enum value.
        /// </summary>
        public static void TriggerPlayWithPartner(SofaGameType sofaGameType)
        {
            Trigger("PlayWithPartner", sofaGameType.ToString());
        }

        public static void TriggerHealSymptomEvent()
        {
            Trigger("HealSymptom");
        }

        public static void TriggerCodyLeaveHomeEvent()
        {
            Trigger("CodyLeaveHome");
        }

        /// <summary>
        /// Takes its name from the GameEvents constant rather than a literal. The arguments are the
        /// attacker and then the target.
        /// </summary>
        public static void TriggerAttackSuccessEvent(IAttacker attacker, IAttackTarget attackTarget)
        {
            Trigger(GameEvents.AttackSuccess, attacker, attackTarget);
        }

        public static void TriggerReassureEvent()
        {
            Trigger(GameEvents.Reassure);
        }

        public static void TriggerSleepEvent()
        {
            Trigger(GameEvents.Sleep);
        }

        /// <summary>
        /// 當角色翻動到搜索點
        /// </summary>
        public static void TriggerFoundSearchPointEvent(SearchPointType searchPointType)
        {
            // Listeners subscribe to "FoundHiddenItemPoint", not to a name matching this method,
            // and receive the SearchPointType value itself.
            Trigger("FoundHiddenItemPoint", searchPointType);
        }

        public static void TriggerRabbitNestWateringEvent()
        {
            Trigger("RabbitNestWatering");
        }

        public static void TriggerLearnAbilityEvent(string abilityId)
        {
            Trigger("SkillLearn", abilityId);
        }

        /// <summary>
        /// Sends the ItemReference object itself as the only argument.
        /// </summary>
        public static void TriggerInventoryItemEnduranceTurnZeroEvent(ItemReference itemRef)
        {
            Trigger("InventoryItemEnduranceTurnZero", itemRef);
        }

        public static void TriggerCodyFishingEvent()
        {
            Trigger("CodyFishing");
        }

        /// <summary>
        /// The payload is the item id followed by the count, the same layout used by the Cody craft
        /// and both gather helpers.
        /// </summary>
        public static void TriggerAnlingCraftEvent(string itemId, int count)
        {
            Trigger("AnlingCraft", itemId, count);
        }

        public static void TriggerCodyCraftEvent(string itemId, int count)
        {
            Trigger("CodyCraft", itemId, count);
        }

        public static void TriggerCodyOpenStorageSpot()
        {
            Trigger("CodyOpenStorageSpot");
        }

        /// <summary>
        /// [Preserve] stops Unity's managed code stripping from removing this method when nothing
        /// references it statically.
        /// </summary>
        [Preserve]
        public static void TriggerFixBackyardTargetEvent()
        {
            Trigger("FixBackyardTarget");
        }

        public static void TriggerGameOverEvent()
        {
            Trigger("GameOver");
        }

        public static void TriggerPushEnemyEvent()
        {
            Trigger("PushEnemy");
        }

        public static void TriggerCodyOpenLockEvent()
        {
            Trigger("CodyOpenLock");
        }

        /// <summary>
        /// Argument order is the member type name string, then the item id.
        /// </summary>
        public static void TriggerMendItemEvent(MemberType memberType, string itemId)
        {
            Trigger("MendItem", memberType.ToString(), itemId);
        }

        public static void TriggerAnlingGatherEvent(string itemId, int count)
        {
            Trigger("AnlingGather", itemId, count);
        }

        public static void TriggerCodyGatherEvent(string itemId, int count)
        {
            Trigger("CodyGather", itemId, count);
        }

        public static void TriggerCutDownEvent()
        {
            Trigger("CutDown");
        }

        public static void TriggerAttackGoodGuyEvent()
        {
            Trigger("AttackGoodGuy");
        }

        public static void TriggerKillGoodGuyEvent()
        {
            Trigger("KillGoodGuy");
        }

        public static void TriggerTradeEvent(string npcId)
        {
            Trigger("Trade", npcId);
        }

        public static void TriggerFreeCatEvent()
        {
            Trigger("FreeCat");
        }

        public static void TriggerCatReturnRewardEvent()
        {
            Trigger("CatReturnReward");
        }

        public static void TriggerPickDriftItemEvent()
        {
            Trigger("PickDriftItem");
        }

        /// <summary>
        /// Unlike TriggerMendItemEvent, this passes the MemberType enum value rather than its name.
        /// </summary>
        public static void TriggerLowEnduranceEvent(MemberType memberType)
        {
            Trigger("LowEndurance", memberType);
        }

        public static void TriggerAssistEvent(string interactId)
        {
            Trigger("Assist", interactId);
        }

        /// <summary>
        /// interactIData defaults to null, but it is still sent as the third element, so the array
        /// always has three entries.
        /// </summary>
        public static void TriggerInteract(string interactId, string role, object interactIData = null)
        {
            Trigger("Interact", interactId, role, interactIData);
        }

        public static void TriggerEatFoodEvent(string itemId, string role)
        {
            Trigger("EatFood", itemId, role);
        }

        /// <summary>
        /// Sends the AIStateType value itself, not its name.
        /// </summary>
        public static void TriggerCodyAIStateChangeEvent(AIStateType stateType)
        {
            Trigger("CodyAIStateChange", stateType);
        }

        /// <summary>
        /// Unlike TriggerFoundSearchPointEvent, this sends the SearchPointType as its name string.
        /// </summary>
        public static void TriggerCodyFoundEvent(SearchPointType type)
        {
            Trigger("CodyFound", type.ToString());
        }

        public static void TriggerCodyPutAwayTrapEvent()
        {
            Trigger("CodyPutAwayTrap");
        }

        public static void TriggerCodyAttackTrainTargetEvent()
        {
            Trigger("CodyAttackTrainTarget");
        }

        public static void TriggerCodyCostBulletEvent()
        {
            Trigger("CodyCostBullet");
        }

        public static void TriggerTrapTriggeredEvent()
        {
            Trigger("TrapTriggered");
        }

        public static void TriggerLocationUnlockedEvent(string locationId)
        {
            Trigger("LocationUnlocked", locationId);
        }

        public static void TriggerCodyPlaceTrapEvent()
        {
            Trigger("CodyPlaceTrap");
        }

        public static void TriggerSkillConditionChangedEvent(string skillId)
        {
            Trigger("SkillConditionChanged", skillId);
        }

        public static void TriggerCodyHelpAnlingStruggleEvent()
        {
            Trigger("CodyHelpAnlingStruggle");
        }

        public static void TriggerFinishedDungeonEvents()
        {
            // Listeners must register the exact literal passed here. It is not derived from the
            // method name.
            Trigger("FinsishedDungeonEvents");
        }
    }
}
