/*
 * Conditional task that casts both the NPC's current friendship type and the configured
 * relationship level to int. It compares them with the chosen operator, always as current against
 * level, and succeeds only when the comparison holds.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using FMODUnity;
using SF;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [TaskName("Friendship Comparison")]
    public class CheckFriendShipLevel : Conditional
    {
        public enum Operation
        {
            LessThan,
            LessThanOrEqualTo,
            EqualTo,
            NotEqualTo,
            GreaterThanOrEqualTo,
            GreaterThan
        }

        /// <summary>
        /// Applied as "current friendship op level"; the default succeeds when the NPC's friendship
        /// is at or above the configured level.
        /// </summary>
        public Operation operation = Operation.GreaterThanOrEqualTo;

        public NpcRelationshipV2 level = NpcRelationshipV2.Friend;

        /// <summary>
        /// Fetched once in OnAwake from the same GameObject. OnUpdate reads it with no null check,
        /// so the task needs an NPCController beside it.
        /// </summary>
        private NPCController _npcController;

        public override void OnAwake()
        {
            _npcController = GetComponent<NPCController>();
        }

        /// <summary>
        /// The conditional is being updated. Return a task status of success or failure.
        /// </summary>
        /// <returns>Success or Failure</returns>
        public override TaskStatus OnUpdate()
        {
            // Each case returns Failure on the opposite of its operator and otherwise falls
            // through to Success. For example, with GreaterThan and both values cast to 2, the
            // check 2 <= 2 holds, so the task fails.
            int playerFriendShipType = (int)_npcController.FriendShipType;
            int level = (int)this.level;
            switch (operation)
            {
                case Operation.LessThan:
                    if (playerFriendShipType >= level) return TaskStatus.Failure;
                    break;
                case Operation.LessThanOrEqualTo:
                    if (playerFriendShipType > level) return TaskStatus.Failure;
                    break;
                case Operation.EqualTo:
                    if (playerFriendShipType != level) return TaskStatus.Failure;
                    break;
                case Operation.NotEqualTo:
                    if (playerFriendShipType == level) return TaskStatus.Failure;
                    break;
                case Operation.GreaterThanOrEqualTo:
                    if (playerFriendShipType < level) return TaskStatus.Failure;
                    break;
                case Operation.GreaterThan:
                    if (playerFriendShipType <= level) return TaskStatus.Failure;
                    break;
                // An operation value outside the six named members fails rather than succeeds.
                default:
                    return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
