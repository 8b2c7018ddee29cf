/*
 * Offers harvesting of plant platforms to the main player as a hold interaction. CheckInteract
 * filters targets and fills a tip generator whose result becomes Description. OnInteract then
 * wraps HarvestAsync in a lazy command and pushes it onto the player. HarvestAsync plays a
 * timeline animation and copies its progress each frame into Progress, the worker and the
 * platform. When it completes without cancellation it hands out crop items, raises an interact
 * event and starts a dialogue bubble, while Progress uses -1 to mean no harvest is running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using UnityEngine;

namespace Undying.Interaction
{
    public class HarvestInteract : InteractOptionProvider, IProgressSource
    {
        public override bool IsHold => true;
        
        /// <summary>
        /// The text comes from the target that last passed CheckInteract, because that call sets
        /// the generator's member type, hold flag and term.
        /// </summary>
        public override string Description => _tipGenerator.Result;

        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        [SerializeField] private TimelineAnimationPlayerV2 dispensaryAnimationPlayer;
        [SerializeField] YarnProgram yarn;
        private string startNode = "Plant_Potato_Finish";

        public float Progress { get; private set; }

        private IPlantPlatformBehaviour _plantPlatformCache;
        private InteractTipGenerator _tipGenerator;

        #region MonoBehaviour

        private void Start()
        {
            // -1 marks idle until HarvestAsync starts a harvest.
            Progress = -1f;
            _tipGenerator = new InteractTipGenerator();
        }

        #endregion

        #region IInteract

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is IPlantPlatformBehaviour target)
            {
                return InteractService.GetMainPlayerInteractButton(target.HarvestInteractId);
            }

            // Fallback button name for targets that are not plant platforms.
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget.TryCast<IPlantPlatformBehaviour>(out var target))
            {
                if (!target.Harvestable)
                {
                    return false;
                }

                var mainPlayer = Service.CharacterService.GetMainPlayer();

                // Cody players are refused while CodyService.CanHarvest is false.
                if (mainPlayer is ICody && !CodyService.CanHarvest)
                {
                    return false;
                }

                // The target cache and tip settings are written only on success, so a rejected
                // target leaves the previous tip in place.
                _plantPlatformCache = target;
                _tipGenerator.MemberType = mainPlayer.GetMemberType();
                _tipGenerator.IsHold = IsHold;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_plantPlatformCache.HarvestInteractId);
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (!interactTarget.TryCast<IPlantPlatformBehaviour>(out var plantPlatform))
            {
                return;
            }
            
            var mainPlayer = Service.CharacterService.GetMainPlayer();
            var id = InteractService.GetHarvestInteractId(plantPlatform);
            var token = tokenSource.Token;
            
            // UniTask.Lazy defers HarvestAsync until the command's lazy task is first awaited, so
            // nothing plays or changes here if the player refuses the command.
            var generalCommand = new LearnableGeneralCommand(mainPlayer, plantPlatform.Entity)
            {
                CommandType = id,
                LazyTask = UniTask.Lazy(() => HarvestAsync(token, mainPlayer, plantPlatform)),
                CancelTokenSource = tokenSource,
            };

            if (mainPlayer.CheckCanPushCommand(generalCommand))
            {
                mainPlayer.PushCommand(generalCommand);
            }
        }

        #endregion

        private async UniTask HarvestAsync(CancellationToken token, IMainPlayer mainPlayer, IPlantPlatformBehaviour plantPlatform)
        {
            var worker = mainPlayer as IWorker;
            plantPlatform.PlayerStartHarvest(worker);
            Progress = 0;
            worker.WorkProgress = Progress;
            plantPlatform.PlantProgress = Progress;
            
            // Dispensary platforms use their own animation player; this local shadows the field of
            // the same name for the rest of the method.
            var animationPlayer = plantPlatform.PlatformType == PlantPlatformType.Dispensary
                ? dispensaryAnimationPlayer
                : this.animationPlayer;
            
            animationPlayer.SetAnchor(plantPlatform.Anchor);
            animationPlayer.Play(token, mainPlayer);

            // Example: an action speed rate of 1.2 with a Cody farming scale of 1.5 plays the
            // animation at 1.8x; non-Cody players keep 1.2.
            var speed = mainPlayer.GetActionSpeedRate();

            if (mainPlayer is ICody)
            {
                speed *= CodyService.FarmingSpeedScale;
            }
            
            animationPlayer.SetSpeed(speed);
            
            // Polls once per frame, and the loop ends only when the animation reports it is no
            // longer playing.
            while (animationPlayer.Playing)
            {
                Progress = animationPlayer.GetProgress();
                worker.WorkProgress = Progress;
                plantPlatform.PlantProgress = Progress;
                await Task.Yield();
            }

            // Progress is reset to idle before the outcome is decided, so both cancelled and
            // completed harvests clear the progress shown on the worker and platform.
            Progress = -1f;
            worker.WorkProgress = Progress;
            plantPlatform.PlantProgress = Progress;

            // A cancelled harvest stops the animation and grants no items, event or dialogue.
            if (token.IsCancellationRequested)
            {
                animationPlayer.Stop();
            }
            else
            {
                foreach (var cropItem in plantPlatform.CropItems)
                {
                    // Each item the player cannot receive goes to DropItemAtCircleRandom at the
                    // player's position.
                    if (!mainPlayer.TryReceiveItem(cropItem, out _))
                    {
                        Service.ItemService.DropItemAtCircleRandom(cropItem, mainPlayer.Position);
                    }
                }
                
                // The event carries the platform's interact id and the player's member type as a
                // string.
                Service.EventService.TriggerInteract(plantPlatform.HarvestInteractId,
                    mainPlayer.GetMemberType().ToString());
                
                plantPlatform.PlayerHarvestFinish();

                // startNode is fixed, so every completed harvest starts the same yarn node.
                DialogueService.StartYarnDialogBubble(yarn, startNode);
            }
        }
    }
}
