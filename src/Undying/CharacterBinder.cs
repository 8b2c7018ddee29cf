/*
 * Binds an actor to the player component on the same GameObject whenever the PreSpawnCharacters
 * event fires. The listener is added in Awake and removed in OnDestroy. The serialized choice
 * takes either a shared actor from the game world, matched by member type, or a new actor made by
 * the component itself.
 */
using System;
using Undying.Actor;
using Undying.GameCharacter.Player;
using UnityEngine;

namespace Undying
{
    public class CharacterBinder : MonoBehaviour
    {
        [SerializeField]
        private ActorType actorType;

        private void Awake()
        {
            Undying.Service.EventService.Register("PreSpawnCharacters", OnPreSpawnCharactersEvent);
        }

        private void OnDestroy()
        {
            Undying.Service.EventService.UnRegister("PreSpawnCharacters", OnPreSpawnCharactersEvent);            
        }

        private void OnPreSpawnCharactersEvent(object[] args)
        {
            IPlayer player = GetComponent<IPlayer>();

            // Only a player that also implements IActorBehaviour can be bound; any other player
            // ignores the event.
            if (player is not IActorBehaviour actorBehaviour)
            {
                return;
            }

            IActor actor;
            switch (actorType)
            {
                case ActorType.Global:
                    // A member type other than Anling or Cody gives null, and that null is still
                    // passed to TryBind.
                    actor = player.GetMemberType() switch
                    {
                        MemberType.Anling => Undying.World.GameWorldBase.Instance.anling,
                        MemberType.Cody => Undying.World.GameWorldBase.Instance.cody,
                        _ => null
                    };
                    break;
                case ActorType.Local:
                    actor = actorBehaviour.GetNewActor();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            actorBehaviour.TryBind(actor);
        }

        enum ActorType
        {
            Global,
            Local,
        }
    }
}
