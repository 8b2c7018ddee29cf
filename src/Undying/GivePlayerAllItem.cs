/*
 * Action that empties every non-empty slot of the NPC's bag and gives the taken items to the
 * player. All items are first withdrawn into a list and then handed out in a second pass. Any item
 * the player cannot receive is dropped near the player.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public class GivePlayerAllItem : Action
    {
        [SerializeField] private SharedGameObject player;
        [SerializeField] private SharedGameObject npc;

        public override TaskStatus OnUpdate()
        {
            Debug.Log("GivePlayerItem, Start");
            
            var playerInfo = player.Value.GetComponent<IPlayer>();            
            var npcController = npc.Value.GetComponentInChildren<NPCController>();            
            List<ItemInfo> drops = new List<ItemInfo>();
            // ToArray takes a snapshot of the slot references before any item is taken out.
            foreach (var slotRef in npcController.Bag.GetAllSlotReference().ToArray())
            {
                var itemSlot = slotRef.GetItemSlot();
                if (itemSlot.IsEmpty())
                {
                    continue;
                }
                
                var count = itemSlot.GetCount();
                // Asks for the slot's full count, so each slot is emptied in a single call.
                npcController.Bag.TryProvideItemAtSlot(slotRef, count, out var providedItem);
                drops.Add(providedItem);
            }
            
            foreach (var dropItem in drops)
            {
                Debug.Log($"GivePlayerItem, item = {dropItem}");
                if (playerInfo.TryReceiveItem(dropItem, out var itemRefSuccess) == false)
                {
                    // Items the player cannot receive are dropped at a random point in a circle
                    // around the player's position.
                    ItemService.DropItemAtCircleRandom(dropItem, playerInfo.Position, 1);
                }
            }
            
            Debug.Log("GivePlayerItem, Finish");

            return TaskStatus.Success;
        }
    }
}
