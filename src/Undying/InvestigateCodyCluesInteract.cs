/*
 * Lets the main player examine a clue object and get a hint about where the partner character is.
 * Choosing the option queues a command whose task is created lazily. That task plays an animation,
 * marks the clue checked and then takes one of three paths based on CodyService.SceneId: no scene
 * is known, the player is already in that scene, or the scene is elsewhere. In the last case a
 * bubble talk names the direction and an inform names the location nearest to one grid step that
 * way.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Plants;
using Undying.Service;

namespace Undying
{
    public class InvestigateCodyCluesInteract : InteractOptionProvider
    {
        [SerializeField]
        private AnimationPlayer animationPlayer;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Check");

        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_Check"));

        /// <summary>
        /// Only CodyCluesBehaviour targets are accepted; no other condition is checked here.
        /// </summary>
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is CodyCluesBehaviour)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// UniTask.Lazy defers InvestigateAsync until the command runs. The command is pushed only
        /// when CheckCanPushCommand accepts it; otherwise nothing happens.
        /// </summary>
        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is CodyCluesBehaviour cluesBehaviour)
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                var commandQueueItem = new InterruptableGeneralCommand(mainPlayer, cluesBehaviour.gameObject)
                {
                    CommandType = "InvestigateCodyClues",
                    LazyTask = UniTask.Lazy(() => InvestigateAsync(mainPlayer, cluesBehaviour)),
                };
                if (mainPlayer.CheckCanPushCommand(commandQueueItem))
                {
                    mainPlayer.PushCommand(commandQueueItem);
                }
            }
        }

        private async UniTask InvestigateAsync(IMainPlayer mainPlayer, CodyCluesBehaviour cluesBehaviour)
        {
            // The clue is marked checked only after the animation's task completes.
            await animationPlayer.Play(default, mainPlayer);
            cluesBehaviour.SetChecked();
            string currentLevelId = LevelService.GetCurrentLevelId();
            // With no partner scene recorded, the player gets the cannot-find bubble and inform,
            // and the FoundUnidentifiedClue blackboard flag is set before returning.
            if (string.IsNullOrEmpty(CodyService.SceneId))
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.InteractableObject, "Footprints_CannotFind");
                UIService.ShowInform("FoundUnidentifiedClue");
                BlackboardService.SetBool("FoundUnidentifiedClue", true);
                return;
            }
            if (currentLevelId == CodyService.SceneId)
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.InteractableObject, "Footprints");
                UIService.ShowInform("FoundCodyFootPrints");
            }
            else
            {
                // Both levels are mapped to map locations. Calling .Value on the returned nullable
                // position throws InvalidOperationException if the location has no position, here
                // and in the search loop below.
                string currentLocationId = GameLocationService.GetLocationIdByLevelId(currentLevelId);
                Direction direction = GameLocationService.GetLocationDirection(currentLocationId, GameLocationService.GetLocationIdByLevelId(CodyService.SceneId));
                Vector2Int currentPosition = GameLocationService.GetPositionByLocationId(currentLocationId).Value;
                Vector2Int nextPosition = Vector2Int.zero;
                Debug.LogError(direction);
                // nextPosition is one grid step from the current location toward the partner's
                // scene, e.g. (3,2) heading East gives (4,2). The direction counts a larger y as
                // North, while the map draws a larger y lower down, so North is south on the map.
                switch (direction)
                {
                    case Direction.West:
                        DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.InteractableObject, "Footprints_West");
                        nextPosition = currentPosition + new Vector2Int(-1, 0);
                        break;
                    case Direction.East:
                        DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.InteractableObject, "Footprints_East");
                        nextPosition = currentPosition + new Vector2Int(1, 0);
                        break;
                    case Direction.South:
                        DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.InteractableObject, "Footprints_North");
                        nextPosition = currentPosition + new Vector2Int(0, -1);
                        break;
                    case Direction.North:
                        DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.InteractableObject, "Footprints_South");
                        nextPosition = currentPosition + new Vector2Int(0, 1);
                        break;
                    default:
                        // Any direction other than the four compass values ends the investigation
                        // with an exception, after the clue has already been marked checked.
                        throw new ArgumentOutOfRangeException();
                }

                // Finds the available location closest to nextPosition by Euclidean distance,
                // excluding the current one. The first candidate is always taken because
                // nearestLocation starts empty, and a tie keeps the earlier one. E.g. nextPosition
                // (4,2) with candidates at (4,3) and (6,2), at distances 1 and 2, picks (4,3).
                string nearestLocation=string.Empty;
                float minDistance = 0;
                foreach (var locationId in GameLocationService.GetAllAvailableLocations())
                {
                    if(locationId==currentLocationId)continue;
                    Vector2Int position = GameLocationService.GetPositionByLocationId(locationId).Value;
                    float distance = Vector2Int.Distance(nextPosition, position);
                    if (string.IsNullOrEmpty(nearestLocation) || distance < minDistance)
                    {
                        nearestLocation = locationId;
                        minDistance = distance;
                    }
                }

                // If the current location is the only available one, no location inform is shown.
                if (!string.IsNullOrEmpty(nearestLocation))
                {
                    LocationDefine locationDefine = GameLocationService.GetLocationDefineByLocationId(nearestLocation);
                    UIService.ShowInformCustom("HousePowerOn", string.Format(LanguageService.GetTranslation("UI/Inform/FoundClue/Direction"), LanguageService.GetTranslation(locationDefine.nameTerm)));
                }
            }
        }
    }
}
