/*
 * Runs a knife assault. On enter it spawns a temporary knife through the main character, sets its
 * push power to 99999, binds it to the knife attack timeline and subscribes a hit handler. Each
 * hit queries the common inventory for knives and takes a damage factor from the first match, or 0
 * when none is found. The hit reaches the main character only if CheckAttackShouldHit allows it.
 * The knife is shown every tick and destroyed on exit.
 */
using System.Collections.Generic;
using System.Linq;
using Undying.HFSM;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class AssaultCommandState : StateMachineStateBehaviour
    {
        [SerializeField]
        private GameObject character;

        [SerializeField]
        private GameObject knifeAttackTimeline;

        private IPlayerControlledMainCharacter _mainCharacter;
        private WeaponBehaviour _tempWeapon;

        protected override void Awake()
        {
            base.Awake();
            State.needsExitTime = true;
            _mainCharacter = character.GetComponent<IPlayerControlledMainCharacter>();
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            var knifeObject = _mainCharacter.CreateTempWeapon("Item_Weapon_Melee_Knife_T01");
            _tempWeapon = knifeObject.GetComponent<WeaponBehaviour>();
            _tempWeapon.SetPushPower(99999);
            AnlingService.BindWeaponToAttackTimeline(_tempWeapon, knifeAttackTimeline);

            // The handler is added to the knife created on this entry, so each entry wires only
            // its own weapon.
            _tempWeapon.OnHitTargetEvent += (attackTarget, hitPos) =>
            {
                float dfactor = 0;
                // The inventory query and factor run on every hit, before the should-hit check.
                List<ItemReference> inventoryItemSlots = InventoryService.CommonInventory.BeginQuery().Where(ItemService.KnifeFilter).EndQuery();
                if (inventoryItemSlots != null && inventoryItemSlots.Count > 0)
                {
                    dfactor = ItemService.CalculateAssaultDamageIncreaseFActor(inventoryItemSlots[0].GetItemInfo());
                }
                if (!_mainCharacter.CheckAttackShouldHit(attackTarget))
                {
                    return;
                }

                _mainCharacter.HandleWeaponAttackTarget(_tempWeapon, attackTarget, hitPos, dfactor);
            };
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);
            if (_tempWeapon != null)
            {
                _tempWeapon.RequestVisible();
            }
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);
            if (_tempWeapon != null)
            {
                // Clearing the field lets OnLogic and a later exit skip the null-checked code
                // until the next entry creates a new knife.
                Destroy(_tempWeapon.gameObject);
                _tempWeapon = null;
            }
        }
    }
}
