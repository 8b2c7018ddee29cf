/*
 * Action that reaches the NPC's controller through its Enemy component. It asks LootService to
 * loot the player's items of the filtered base types for that NPC, then succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [TaskName("LootPlayerItem")]
    public class LootPlayerAllItem : Action
    {
        [SerializeField] 
        private SharedGameObject player;
        
        [SerializeField] 
        private SharedGameObject npc;
        
        /// <summary>
        /// Flag set of item base types to take; by default it combines weapon, food, med, tool, res
        /// and placement.
        /// </summary>
        [SerializeField]
        private BaseTypeWrapper typeFilter = BaseTypeWrapper.weapon | BaseTypeWrapper.food | BaseTypeWrapper.med | BaseTypeWrapper.tool | BaseTypeWrapper.res | BaseTypeWrapper.placement;
        
        public override TaskStatus OnUpdate()
        {
            var playerInfo = player.Value.GetComponent<IPlayer>();
            var npcController = npc.Value.GetComponent<Enemy>().thisCharacter as NPCController;
            LootService.LootPlayerItem(typeFilter, npcController);
            return TaskStatus.Success;
        }
    }
}
