/*
 * Offers an exit option on DoorBehaviour targets and, when used, moves the player to the door's
 * target level and spawn point. If a Cody partner is currently in a hide point, it shows a
 * left-behind bubble instead and does not travel.
 */
using Cysharp.Threading.Tasks;
using FMOD;
using System.Threading;
using Undying.Inventory;
using UnityEngine;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Service;

namespace Undying.Interaction
{
    public class EnterDoorInteract : InteractOptionProvider
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Exit_HomeL12Town");
        
        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_Exit_HomeL12Town"));

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is DoorBehaviour) return true;
            else return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is DoorBehaviour doorBehaviour)
            {
                // The pattern match fails when there is no partner or the partner is not ICody, so
                // travel then goes ahead.
                if (CharacterService.GetPartnerPlayer() is ICody codyPartner && codyPartner.CheckInHidePoint())
                {
                    DialogueService.ShowLeftMemberBehindBubble(CharacterService.MainPlayerMemberType);
                    return;
                }

                // The origin is the current level plus the door's own spawn point; the destination
                // is the door's TargetLevel and TargetSpawnPoint.
                LevelService.GotoLevelFromSameLocation(LevelService.GetCurrentLevelId(), doorBehaviour.SpawnPointId, doorBehaviour.TargetLevel, doorBehaviour.TargetSpawnPoint);
            }
        }
    }
}
