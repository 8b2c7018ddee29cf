/*
 * Turns a kill by a player into an event-bus event chosen by the victim's kind, carrying the
 * killer's member type as a string. The victim's kind comes from its components: an NPCController
 * maps to GodGuy and an EnemyController to Zombie. Any other object yields an empty kind and
 * raises no event.
 */
using Undying.EventBus;
using Undying.GameCharacter.Player;

namespace Undying
{
    public static class PlayerKillEventService
    {
        public static void HandlePlayerKillEvent(UnityEngine.GameObject playerObj, UnityEngine.GameObject beKilled)
        {
            var playerCharacter = playerObj.GetComponent<IPlayer>();
            var playerType = playerCharacter.GetMemberType().ToString();

            var beKilledType = GetBeKilledCharacterType(beKilled);
            switch (beKilledType)
            {
                case "Zombie":
                    EventBusSystem.Instance.Trigger(EventBusConst.MainCharacterZombieKill, playerType);
                    break;
                case "GodGuy":
                    EventBusSystem.Instance.Trigger(EventBusConst.MainCharacterGodGuyKill, playerType);
                    break;
                case "BadGuy":
                    EventBusSystem.Instance.Trigger(EventBusConst.MainCharacterBadGuyKill, playerType);
                    break;
            }
        }

        private static string GetBeKilledCharacterType(UnityEngine.GameObject beAttacked)
        {
            // NPCController is checked first, so an object with both components counts as GodGuy.
            if (beAttacked.TryGetComponent<NPCController>(out var _))
                return "GodGuy";

            if (beAttacked.TryGetComponent<EnemyController>(out var _))
                return "Zombie";

            return string.Empty;
        }
    }
}
