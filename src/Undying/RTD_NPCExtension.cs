/*
 * Extension that folds an NPC's friendship level into the three-way NPCRelationship, using the
 * finer NpcRelationshipV2 type from NPCService.
 */
using UnityEngine;

namespace Undying
{
    using UnityEngine.Serialization;
    using System;
    using Attribute = GameCharacter.Attribute;
    using Undying.Service;
    using ItemData = Item.ItemData;

    public static class RTD_NPCExtension
    {
        public static NPCRelationship GetNPCRelationship(this NPCActor npc)
        {
            // Stranger and Acquaintance map to Stranger, and BestFriend, Colleague and Worker map
            // to Family. Friend1, Friend2 and any other value fall to Friend, because default
            // shares that section.
            switch (NPCService.GetNpcFriendshipTypeByLevel(npc._friendshipLv))
            {
                case NpcRelationshipV2.Stranger:
                case NpcRelationshipV2.Acquaintance:
                    return NPCRelationship.Stranger;
                case NpcRelationshipV2.Friend1:
                case NpcRelationshipV2.Friend2:
                default:
                    return NPCRelationship.Friend;
                case NpcRelationshipV2.BestFriend:
                case NpcRelationshipV2.Colleague:
                case NpcRelationshipV2.Worker:
                    return NPCRelationship.Family;
            }
        }
    }
}
