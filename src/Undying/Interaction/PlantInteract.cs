/*
 * Lets the main player plant seeds on a plot: CheckInteract screens the plot and prepares the tip
 * text, OnInteract opens the planting dialog, and Plant queues a command whose lazy task runs
 * PlantAsync. PlantAsync takes seeds from the inventory, plays a timeline chosen by the plot type,
 * and each frame copies the animation's progress into Progress, the worker and the plot. A
 * cancelled run returns the seeds, while a finished run hands them to the plot and may also play
 * an automatic watering. Progress is -1 whenever no planting is running, which hides any progress
 * bar driven by it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bolt;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.GameData;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying.Interaction
{
    /// <summary>
    /// Also acts as an IProgressSource, so a ProgressIndicator on the same object can draw the
    /// planting bar from Progress.
    /// </summary>
    public class PlantInteract : InteractOptionProvider, IProgressSource
    {
        /// <summary>
        /// One player serves several timelines; PlantAsync swaps its director before each Play.
        /// </summary>
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        [SerializeField] private PlayableDirector plantDirector;
        [SerializeField] private PlayableDirector useGrindMachineDirector;
        [SerializeField] private PlayableDirector dispensaryDirector;
        [SerializeField] private PlayableDirector peeDirector;
        private IPlantPlatformBehaviour _plantPlatformCache;
        public override bool IsHold => false;
        /// <summary>
        /// Built in Awake; CheckInteract fills its MemberType and Term, and Description reads its
        /// Result.
        /// </summary>
        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;


        private IProgressReader _reader;

        /// <summary>
        /// Takes values from 0 to 1 while the planting animation runs, and -1 otherwise.
        /// </summary>
        public float Progress { get; private set; }

        private void Awake()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        private void Start()
        {
            // -1 lies outside 0..1, so an indicator reading this value shows no bar until planting
            // starts.
            Progress = -1;
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            // A plot supplies its own interact id for the button; any other target falls back to
            // the fixed "FirstAction" string.
            if (interactTarget is IPlantPlatformBehaviour platformBehaviour)
            {
                return InteractService.GetMainPlayerInteractButton(platformBehaviour.PlantInteractId);
            }

            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget.TryCast(out IPlantPlatformBehaviour plantPlatform))
            {
                // A plot that needs reclaiming is refused until it has been reclaimed, and an
                // occupied plot is refused too.
                if (plantPlatform.NeedReclaim && !plantPlatform.HasReclaim)
                {
                    return false;
                }

                if (plantPlatform.Planted)
                {
                    return false;
                }

                // When Cody is the main player, CodyService.CanPlant can block planting.
                if (CharacterService.GetMainPlayer() is ICody && !CodyService.CanPlant)
                {
                    return false;
                }

                // The cached plot supplies the interact tip term; PlantAsync checks and waters
                // the plot it planted.
                _plantPlatformCache = plantPlatform;
                // The tip is spoken as the current main player, using the description term for
                // this plot's interact id.
                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_plantPlatformCache.PlantInteractId);

                return true;
            }

            return false;
        }

        public override async void OnInteract(
            IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget.TryCast<IPlantPlatformBehaviour>(out var plantPlatform))
            {
                // This list is used here only to test whether Anling or Cody, whichever exist, has
                // anything this plot accepts.
                List<PlantData> list = new List<PlantData>();
                var anling = CharacterService.GetAnling();
                var cody = CharacterService.GetCody();
                if (anling != null)
                {
                    var al = PlantService.GetPlayerCanPlantList(plantPlatform, anling);
                    list.AddRange(al);
                }
                if (cody != null)
                {
                    var codyal = PlantService.GetPlayerCanPlantList(plantPlatform, cody);
                    list.AddRange(codyal);
                }

                // With nothing plantable, the main player shows the plot's NoSeedTerm bubble and
                // no dialog opens.
                if (list.Count == 0)
                {
                    DialogueService.ShowMemberDialogueBubble(
                        CharacterService.GetMainPlayer().GetMemberType(), plantPlatform.NoSeedTerm);
                    return;
                }

                // The dialog opens one frame later, after this interaction call has returned.
                await Task.Yield();
                GameUI.Instance.Dialog.Show("Dialog_PlantV2").SendData(plantPlatform);
            }
        }

        public void Plant(IMainPlayer mainPlayer, GameObject plantPlatformObj, string plantId)
        {
            var plantPlatform = plantPlatformObj.GetComponent<IPlantPlatformBehaviour>();
            string commandType = InteractService.GetPlantInteractId(plantPlatform);

            // The same source is given to the command and to PlantAsync, so cancelling the command
            // stops the loops there.
            CancellationTokenSource tokenSource = new CancellationTokenSource();

            // UniTask.Lazy defers PlantAsync until the command actually runs; if
            // CheckCanPushCommand refuses it, no seeds are taken.
            LearnableInterruptableGeneralCommand command =
                new LearnableInterruptableGeneralCommand(mainPlayer, plantPlatformObj)
                {
                    CommandType = commandType,
                    LazyTask = UniTask.Lazy(() => PlantAsync(tokenSource, mainPlayer, plantPlatform, plantId)),
                    CancelTokenSource = tokenSource
                };

            if (mainPlayer.CheckCanPushCommand(command))
            {
                mainPlayer.PushCommand(command);
            }
        }

        private async UniTask PlantAsync(
            CancellationTokenSource tokenSource,
            IMainPlayer mainPlayer, IPlantPlatformBehaviour plantPlatform,
            string plantId)
        {
            PlantData plantData = SingletonData.PlantDatabase
                .GetData(plantId);

            // Cody sometimes plants two seeds: with a possibility of 0.3, a roll of 0.2 and at
            // least 2 seeds in the inventory, takeCount becomes 2.
            int takeCount = 1;
            if (mainPlayer is ICody && Random.Range(0f, 1f) < CodyService.PlantTwoSeedPossibility &&
                InventoryService.GetInventoryItemCount(plantData.种子) >= 2)
            {
                takeCount = 2;
            }

            UseHomeResources useHomeResources = null;
            // Only the concrete PlantPlatformBehaviour can carry UseHomeResources; otherwise a
            // null storage level is passed.
            if (plantPlatform is PlantPlatformBehaviour pPBehaviour)
            {
                useHomeResources = pPBehaviour.GetComponent<UseHomeResources>();
            }

            // If the seeds can't be provided, the method returns before any animation or progress
            // change.
            if (!InventoryService.TryProvideInventoryItem(plantData.种子, takeCount,
                    useHomeResources == null ? null : useHomeResources.GetStoragesLevel(),
                    out ItemInfo seedItemInfo))
            {
                return;
            }

            animationPlayer.SetAnchor(plantPlatform.Anchor);
            plantPlatform.PlayerStartPlant(mainPlayer as IWorker);

            // Normal and Tree share the planting timeline; any other type keeps whichever director
            // the player last had.
            switch (plantPlatform.PlatformType)
            {
                case PlantPlatformType.Normal:
                case PlantPlatformType.Tree:
                    animationPlayer.SetDirector(plantDirector);
                    break;
                case PlantPlatformType.Streak:
                    animationPlayer.SetDirector(useGrindMachineDirector);
                    break;
                case PlantPlatformType.Dispensary:
                    animationPlayer.SetDirector(dispensaryDirector);
                    break;
            }

            animationPlayer.Play(default, mainPlayer);
            // The speed is the player's action rate, scaled for Cody: a rate of 1.2 with a
            // FarmingSpeedScale of 0.5 plays at 0.6.
            float timeRate = mainPlayer.GetActionSpeedRate();
            if (mainPlayer is ICody)
            {
                timeRate *= CodyService.FarmingSpeedScale;
            }
            animationPlayer.SetSpeed(timeRate);

            Progress = 0;
            var worker = mainPlayer as IWorker;
            worker.WorkProgress = Progress;
            plantPlatform.PlantProgress = Progress;
            // Each frame mirrors the animation's progress to the worker and the plot until the
            // timeline stops or cancellation is requested.
            while (animationPlayer.Playing)
            {
                if (tokenSource.IsCancellationRequested)
                {
                    break;
                }
                Progress = animationPlayer.GetProgress();
                worker.WorkProgress = Progress;
                plantPlatform.PlantProgress = Progress;
                await Task.Yield();
            }

            // The reset to -1 comes before the cancel check, so bars clear on both outcomes.
            Progress = -1;
            worker.WorkProgress = Progress;
            plantPlatform.PlantProgress = Progress;
            worker = null;

            if (tokenSource.IsCancellationRequested)
            {
                // A cancelled plant gives the taken seeds back, and PlayerPlantFinish is not
                // called.
                animationPlayer.Stop();
                ItemService.ReturnItem(seedItemInfo, mainPlayer);
                return;
            }

            // The plot receives the count actually provided (1 or 2), and an interact event is
            // raised with the member type name.
            plantPlatform.PlayerPlantFinish(plantId, seedItemInfo.count);
            string id = InteractService.GetPlantInteractId(plantPlatform);
            var memberType = mainPlayer.GetMemberType();
            EventService.TriggerInteract(id, memberType.ToString());
            
            // Automatic watering needs Cody, a plot short of water, Thirsty at or above the
            // threshold, and a successful random roll.
            if (mainPlayer is ICody && 
                plantPlatform.LackWater && 
                mainPlayer.GetAttributeValue("Thirsty") >= CodyService.AutoWateringNeedWaterValue &&
                Random.Range(0f, 1f) < CodyService.AutoWateringPossibility)
            {
                animationPlayer.SetDirector(peeDirector);
                // The watering animation uses the plain action rate without FarmingSpeedScale, and
                // Progress stays -1, so no bar shows.
                float timeRate1 = mainPlayer.GetActionSpeedRate();
                animationPlayer.Play(default, mainPlayer);
                animationPlayer.SetSpeed(timeRate1);
                while (animationPlayer.Playing)
                {
                    if (tokenSource.IsCancellationRequested)
                    {
                        break;
                    }
                    await Task.Yield();
                }

                if (tokenSource.IsCancellationRequested)
                {
                    animationPlayer.Stop();
                }
                else
                {
                    // The plot is filled by its full needed amount, and Cody's Thirsty drops by 3;
                    // a cancelled watering adds nothing.
                    plantPlatform.AddWater(plantPlatform.GetNeedWaterCount());
                    CodyService.AddAttributeValue("Thirsty", -3);
                }
            }
        }
    }
}
