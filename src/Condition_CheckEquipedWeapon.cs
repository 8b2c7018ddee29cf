/*
 * Succeeds when the weapon slot of the chosen role holds the item whose id is targetWeaponItemId,
 * and fails otherwise.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Service;

[TaskCategory("Mission")]
public class Condition_CheckEquipedWeapon : Conditional
{
    public Role role;
    public string targetWeaponItemId;
    public override TaskStatus OnUpdate()
    {
        if(GetEquipment().GetItemInfo().itemId != targetWeaponItemId)
        {
            return TaskStatus.Failure;
        }

        return TaskStatus.Success;
    }

    /// <summary>
    /// Only Anling and Cody are looked up; any other role yields ItemReference.Null, whose item
    /// info is then compared in the same way.
    /// </summary>
    ItemReference GetEquipment()
    {
         if(role == Role.Anling)
        {
            return AnlingService.GetEquipmentItemReference(EquipmentSlotType.Weapon);
        }
        else if(role == Role.Cody)
        {
            return CodyService.GetEquipmentItemReference(EquipmentSlotType.Weapon);
        }
        return ItemReference.Null;
    }
}
