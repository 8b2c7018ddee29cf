/*
 * Reads the item in one equipment slot of the IPlayer on the shared player object and succeeds
 * only when its id equals itemId.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Undying.Service;
using Undying.GameCharacter.Player;

public class CheckPlayerEquipment : Conditional
{
    public SharedGameObject player;
    public EquipmentSlotType slotType;

    public string itemId;

    public override TaskStatus OnUpdate()
    {
        if (player.Value.GetComponent<IPlayer>().GetEquipment(slotType).GetItemInfo().itemId != itemId)
        {
            return TaskStatus.Failure;
        }

        return TaskStatus.Success;
    }
}
