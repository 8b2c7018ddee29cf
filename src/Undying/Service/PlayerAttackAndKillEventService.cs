/*
 * Turns player attacks and kills into game events. An interact id is looked up for the target,
 * then fired twice: once as an interact event tagged with the player's member type, and once as a
 * plain event.
 */
using UnityEngine;
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Player;

namespace Undying.Service
{
    public static class PlayerAttackAndKillEventService
    {
        public static void HandlePlayerAttackEvent(IPlayer player, IAttackTarget attackTarget)
        {
            string interactId = InteractService.GetAttackInteractId(attackTarget);
            // The interact event carries the member type name and fires before the plain event.
            EventService.TriggerInteract(interactId, player.GetMemberType().ToString());
            EventService.Trigger(interactId);
        }

        public static void HandlePlayerKillEvent(IPlayer player, GameObject beKilled)
        {
            string killId = string.Empty;
            // Only AnLing and Cody players get an id. For any other player, or when the lookup
            // yields null or empty, no event fires.
            if (player is IAnling)//AnLing
            {
                killId = InteractService.GetKillInteractId(beKilled);
            }
            else if (player is ICody)
            {
                killId = InteractService.GetCodyPutDownInteractId(beKilled);
            }

            if (string.IsNullOrEmpty(killId))
            {
                return;
            }

            EventService.TriggerInteract(killId, player.GetMemberType().ToString());
            EventService.Trigger(killId);
        }

        private static string GetCharacterType(GameObject characterObj)
        {
            if (characterObj.TryGetComponent(out INPC _))
            {
                return "NPC";
            }
            else if (characterObj.TryGetComponent(out IEnemyController enemyController))
            {
                return "Zombie";
            }

            return string.Empty;
        }
    }
}
