/*
 * Runs the work jobs of a disassemble platform: taking items apart, mending them and enhancing
 * them. OnInteract only opens the "Dialog_DisassembleV2" dialog with the platform and the main
 * player. Disassemble, Mend and Enhance each build a MainPlayerDisassembleCommand with a fresh
 * cancellation source and a lazily started async job, and push it if the main player accepts. Each
 * job joins the platform as main worker, loops an animation, and derives a duration in game
 * seconds. It then polls TimeService to publish 0..1 progress to the worker and the platform, and
 * finally either refunds everything on cancel or charges power and hands over the result.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.GameCharacter.Player;
using Undying.GameCharacter;

namespace Undying
{
    /// <summary>
    /// The command for one platform job, holding its WorkType. A partner can assist at the
    /// platform's CodyAnchor, and OnPartnerJoin switches the event tag in OnComplete from the
    /// owner's member name to "Both".
    /// </summary>
    public class MainPlayerDisassembleCommand : GeneralCommand, IAssistableCommand, ILearnableCommand, IInterruptableCommand
    {
        /// <summary>
        /// StudyKey and CommandId both mirror CommandType, for example "InteractData_Op_Plat_Fix"
        /// for a Mend command.
        /// </summary>
        public string StudyKey => CommandType;
        public bool Assistable => true;
        /// <summary>
        /// Read from the CodyAnchor transform each time it is asked for, so it follows that anchor
        /// if it moves.
        /// </summary>
        public (Vector3 position, Vector3 forward) AssistAnchor => (_disassemblePlatform.CodyAnchor.position, _disassemblePlatform.CodyAnchor.forward);
        public bool PartnerJoined { get; private set; }

        public void OnPartnerJoin()
        {
            PartnerJoined = true;
        }

        private IPlayer _player;

        public string CommandId => CommandType;

        private readonly DisassemblePlatformBehaviour _disassemblePlatform;

        public MainPlayerDisassembleCommand(IPlayer owner, GameObject targetGameObject, DisassemblePlatformBehaviour disassemblePlatform, WorkType workType) : base(owner, targetGameObject)
        {
            _player = owner;
            _disassemblePlatform = disassemblePlatform;
            CurrentWorkType = workType;
        }

        public WorkType CurrentWorkType { get; private set; }

        /// <summary>
        /// A Disassemble job fires one interact event per item, so a DisassembleItemCount of 3
        /// fires three events. Mend and Enhance both fire "InteractData_Repair_Plat_Disassemble"
        /// once, and any other WorkType throws.
        /// </summary>
        protected override void OnComplete()
        {
            base.OnComplete();
            switch (CurrentWorkType)
            {
                case WorkType.Disassemble:
                    for (int i = 0; i < _disassemblePlatform.DisassembleItemCount; i++)
                    {
                        EventService.TriggerInteract("InteractData_Op_Plat_Disassemble", PartnerJoined ? "Both" : _player.GetMemberType().ToString());
                    }
                    break;
                case WorkType.Mend:
                    EventService.TriggerInteract("InteractData_Repair_Plat_Disassemble", PartnerJoined ? "Both" : _player.GetMemberType().ToString());
                    break;
                case WorkType.Enhance:
                    EventService.TriggerInteract("InteractData_Repair_Plat_Disassemble", PartnerJoined ? "Both" : _player.GetMemberType().ToString());
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public bool CanManualInterrupt => true;

    }

    public sealed class DisassembleInteract : InteractOptionProvider
    {
        [SerializeField]
        private AnimationPlayer animationPlayer;

        /// <summary>
        /// Falls back to "Interact_Disassemble" when Start found no interact data or an empty
        /// localization key.
        /// </summary>
        public override string Description
        {
            get
            {
                if (string.IsNullOrEmpty(_interactTermCache))
                {
                    return Language.GetTheTranslation("Interact_Disassemble");
                }
                return Language.GetTheTranslation(_interactTermCache);
            }
        }

        private string _interactTermCache;

        /// <summary>
        /// The button is the disassemble one for every target, including for mend and enhance.
        /// </summary>
        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Op_Plat_Disassemble");
        }

        private TempItemContainer _tempItemContainer;

        private void Start()
        {
            InteractData disassembleData = SingletonData.InteractDatabase.GetData("InteractData_Op_Plat_Disassemble");
            if (disassembleData != null)
            {
                _interactTermCache = disassembleData.Loclizationkey;
            }
        }

        /// <summary>
        /// Only a platform that is neither disassembling nor mending offers this option.
        /// </summary>
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is DisassemblePlatformBehaviour disassemblePlatform)
            {
                if (disassemblePlatform.Disassembling)
                {
                    return false;
                }
                if (disassemblePlatform.IsMendingItem)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {

            if (interactTarget is DisassemblePlatformBehaviour disassemblePlatform)
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                // No command starts here; the dialog receives the platform and the player.
                GameUI.Instance.Dialog.Show("Dialog_DisassembleV2").SendData(
                    disassemblePlatform, mainPlayer);
            }
        }

        public void Disassemble(GameObject disassemblePlatformObj, ItemReference itemRef)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            var disassemblePlatform = disassemblePlatformObj.GetComponent<DisassemblePlatformBehaviour>();
            var commandType = "InteractData_Op_Plat_Disassemble";
            // The same source goes to the command as CancelTokenSource and, through its token, to
            // the job, whose progress loop stops once that source is cancelled.
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            var disassembleCommand = new MainPlayerDisassembleCommand(mainPlayer, disassemblePlatformObj,
                disassemblePlatform, WorkType.Disassemble)
            {
                CommandType = commandType,
                LazyTask = UniTask.Lazy(() => DisassembleAsync(tokenSource.Token, mainPlayer, itemRef, disassemblePlatform)),
                CancelTokenSource = tokenSource
            };
            if (mainPlayer.CheckCanPushCommand(disassembleCommand))
            {
                mainPlayer.PushCommand(disassembleCommand);
            }
        }

        public void Mend(GameObject disassemblePlatformObj, ItemReference itemRef)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            var disassemblePlatform = disassemblePlatformObj.GetComponent<DisassemblePlatformBehaviour>();
            var commandType = "InteractData_Op_Plat_Fix";
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            var disassembleCommand = new MainPlayerDisassembleCommand(mainPlayer, disassemblePlatformObj,
                disassemblePlatform, WorkType.Mend)
            {
                CommandType = commandType,
                LazyTask = UniTask.Lazy(() => MendAsync(tokenSource.Token, mainPlayer, itemRef, disassemblePlatform)),
                CancelTokenSource = tokenSource
            };
            if (mainPlayer.CheckCanPushCommand(disassembleCommand))
            {
                mainPlayer.PushCommand(disassembleCommand);
            }
        }


        /// <summary>
        /// Shared by every Enhance job of this component. EnhanceAsync reads it when it takes
        /// materials and again in DoEnhance, so it always holds the key from the latest Enhance
        /// call.
        /// </summary>
        private string enhanceOptionKey;


        public void Enhance(GameObject disassemblePlatformObj, ItemReference sourceItemRef, string optionKey)
        {
            enhanceOptionKey = optionKey;
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            var disassemblePlatform = disassemblePlatformObj.GetComponent<DisassemblePlatformBehaviour>();
            var commandType = "InteractData_Op_Plat_Enhance";
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            var disassembleCommand = new MainPlayerDisassembleCommand(mainPlayer, disassemblePlatformObj,
                disassemblePlatform, WorkType.Enhance)
            {
                CommandType = commandType,
                LazyTask = UniTask.Lazy(() => EnhanceAsync(tokenSource.Token, mainPlayer, sourceItemRef, disassemblePlatform)),
                CancelTokenSource = tokenSource
            };
            if (mainPlayer.CheckCanPushCommand(disassembleCommand))
            {
                mainPlayer.PushCommand(disassembleCommand);
            }
        }

        private async UniTask DisassembleAsync(CancellationToken token, IMainPlayer mainPlayer,
            ItemReference itemRef, DisassemblePlatformBehaviour disassemblePlatform)
        {
            var itemId = itemRef.ItemId;

            // The player stays registered as main worker until MainWorkerExit runs after the
            // progress loop, on both success and cancel.
            disassemblePlatform.MainWorkerJoin(mainPlayer.Entity);

            var itemInfo = itemRef.GetItemInfo();


            animationPlayer.SetAnchor(disassemblePlatform.AnlingAnchor);
            // The animation is not awaited; TimelineLooper keeps it looping until StopLoop is
            // called after the progress loop.
            animationPlayer.Play(this.GetCancellationTokenOnDestroy(), mainPlayer);
            animationPlayer.GetComponent<TimelineLooper>().StartLoop();
            disassemblePlatform.PlayUpgradeSound(true, disassemblePlatform.transform.position, 1);


            uint currentGameTotalSeconds = TimeService.GetGameTotalSeconds();
            var startTime = currentGameTotalSeconds;
            // Worked example: a recipe time of 5 with craft scale 1.2 gives 6, and efficiency
            // level 1 with a rate of 0.5 gives 3. Casting to uint drops any fraction, so 3.6 would
            // become 3. Times 60, this is compared with differences of
            // TimeService.GetGameTotalSeconds.
            var time = disassemblePlatform.GetRecipe(itemInfo.itemId).GetDisassembleTime() * DifficultyService.GetCraftTimeScale();
            time *= disassemblePlatform.GetEfficencyLevel() == 1 ?
                disassemblePlatform.GetDisassembleEfficencyRate() : 1;
            float duration = (uint)time * 60;

            float rate = mainPlayer.GetActionSpeedRate();
            if(mainPlayer is ICody)
            {
                rate *= CodyService.DisassembleMendEnhanceSpeedScale;
            }
            // A higher action speed shortens the job; Cody's extra scale multiplies in first, so
            // 180 at a rate of 1.5 becomes 120.
            duration /= rate;


            float Progress = 0;
            var worker = mainPlayer as IWorker;
            worker.WorkProgress = Progress;
            disassemblePlatform._Progress = Progress;
            // If the truncated time is 0, duration is 0 and the first division gives NaN or
            // infinity, both of which end the loop at once, so the job completes on its first
            // frame.
            while (Progress < 1f)
            {
                // Cancellation is checked before each clock read, and the loop then waits one
                // frame.
                if (token.IsCancellationRequested) break;
                currentGameTotalSeconds = TimeService.GetGameTotalSeconds();
                Progress = (currentGameTotalSeconds - startTime) / duration;
                worker.WorkProgress = Progress;
                disassemblePlatform._Progress = Progress;
                await UniTask.Yield();
            }
            // -1 is written to both worker and platform whether the loop finished or was
            // cancelled.
            Progress = -1;
            worker.WorkProgress = Progress;
            disassemblePlatform._Progress = Progress;

            animationPlayer.GetComponent<TimelineLooper>().StopLoop(true).Forget();

            // WorkSuccess and MainWorkerExit run before the cancel check, so they also run on a
            // cancelled disassemble.
            disassemblePlatform.WorkSuccess();
            disassemblePlatform.MainWorkerExit();
            if (token.IsCancellationRequested)
            {
                disassemblePlatform.PlayUpgradeSound(false, disassemblePlatform.transform.position, 0);
                // On cancel, no power is charged and the platform's DisassemblingItem goes back to
                // the player.
                ItemService.ReturnItem(disassemblePlatform.DisassemblingItem, mainPlayer);
            }
            else
            {
                // Power is the per-item cost times the item count, adjusted by CodyService when
                // Cody works.
                float powerCost = disassemblePlatform.GetDisassemblePowerCost(itemId) * disassemblePlatform.DisassembleItemCount;

                if(mainPlayer is ICody)
                {
                    powerCost = CodyService.ModifyDisassemblePowerCost(powerCost);
                }

                disassemblePlatform.CostPower(powerCost);

                int extraItemCount = 0;

                var bonusItems = disassemblePlatform.GetBonusItem(itemInfo);

                // Each unit of DisassembleItemCount gives the item once. For Cody each unit also
                // rolls 0..1 against DisassembleExtraItemPossibility, and each hit grants the
                // whole bonus list again, dropping near the player whatever the team inventory
                // cannot take.
                for (int i = 0; i < disassemblePlatform.DisassembleItemCount; i++)
                {
                    disassemblePlatform.GivePlayerItem(itemInfo);

                    if(mainPlayer is ICody && UnityEngine.Random.Range(0, 1f) < CodyService.DisassembleExtraItemPossibility)
                    {
                        extraItemCount++;

                        foreach(var bonusItem in bonusItems)
                        {
                            if (!InventoryService.TryReceiveTeamItem(bonusItem))
                            {
                                ItemService.DropItemAtCircleRandom(bonusItem, mainPlayer.Position);
                            }
                        }
                    }
                }

                // The bubble names only the first bonus item, while ShowBonusItem receives the
                // full list and the number of hits.
                if(extraItemCount > 0)
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Disassemble, "Disassemble", new string[] { Language.GetTheTranslation("Item/" + bonusItems[0].itemId) });
                    UIService.ShowBonusItem(bonusItems, extraItemCount);
                }

                disassemblePlatform.PlayUpgradeSound(true, disassemblePlatform.transform.position, 0);
            }

            // Cleared on both outcomes, after the worker has already left.
            disassemblePlatform.DisassemblingItem = ItemInfo.Null;
        }

        private async UniTask MendAsync(CancellationToken token, IMainPlayer mainPlayer,
            ItemReference sourceItemRef, DisassemblePlatformBehaviour disassemblePlatform)
        {
            // The whole stack leaves the source reference, because its full count is subtracted,
            // and becomes the platform's MendingItem.
            var medingItem = sourceItemRef.GetItemInfo();
            sourceItemRef.ChangeCount(-medingItem.count);
            disassemblePlatform.MainWorkerJoin(mainPlayer.Entity);
            disassemblePlatform.MendingItem = medingItem;

            //Calculate material cost
            ItemMaterial[] materials = disassemblePlatform
                    .GetMendItemMaterialCost(medingItem.itemId, medingItem.endurance, ItemService.GetMaxEndurance(medingItem));

            // This reduction roll is made for any main player, not only Cody.
            if (UnityEngine.Random.Range(0f, 1f) < CodyService.ReduceMendMaterialPossibility)
            {
                CodyService.RandomReduceMendMaterial(materials);
            }

            List<ItemInfo> providedItems = new List<ItemInfo>();
            foreach (var m in materials)
            {
                // Materials are drawn only from inventory scoped to the current level id, and each
                // out result is kept so that a cancel can refund it.
                InventoryService.TryProvideInventoryItem(m, new string[] { LevelService.GetCurrentLevelId() }, out var result);
                providedItems.Add(result);
            }

            animationPlayer.SetAnchor(disassemblePlatform.AnlingAnchor);
            animationPlayer.Play(default, mainPlayer);
            animationPlayer.GetComponent<TimelineLooper>().StartLoop();

            uint currentGameTotalSeconds = TimeService.GetGameTotalSeconds();

            var startTime = currentGameTotalSeconds;
            // Mending uses a fixed base of 10 rather than a recipe time: with scale 1.5 that gives
            // 15, and after the uint cast and the factor 60 it gives 900, before the speed rate
            // divides it.
            var time = 10 * DifficultyService.GetCraftTimeScale();
            time *= disassemblePlatform.GetEfficencyLevel() == 1 ?
                    disassemblePlatform.GetDisassembleEfficencyRate() : 1;
            float duration = (uint)time * 60;
            float rate = mainPlayer.GetActionSpeedRate();
            if (mainPlayer is ICody)
            {
                rate *= CodyService.DisassembleMendEnhanceSpeedScale;
            }
            duration /= rate;

            disassemblePlatform.PlayUpgradeSound(true, disassemblePlatform.transform.position, 1);

            float Progress = 0;
            IWorker worker = mainPlayer as IWorker;
            worker.WorkProgress = Progress;
            disassemblePlatform._Progress = Progress;
            while (Progress < 1f)
            {
                if (token.IsCancellationRequested) break;
                currentGameTotalSeconds = TimeService.GetGameTotalSeconds();
                Progress = (currentGameTotalSeconds - startTime) / duration;
                worker.WorkProgress = Progress;
                disassemblePlatform._Progress = Progress;
                await Task.Yield();
            }

            Progress = -1;
            worker.WorkProgress = Progress;
            disassemblePlatform._Progress = Progress;

            animationPlayer.GetComponent<TimelineLooper>().StopLoop(true).Forget();

            // On cancel, every provided material and the item itself go back to the player, and no
            // power or WorkSuccess is applied.
            if (token.IsCancellationRequested)
            {
                foreach (var i in providedItems)
                {
                    ItemService.ReturnItem(i, mainPlayer);
                }

                ItemService.ReturnItem(medingItem, mainPlayer);
                disassemblePlatform.PlayUpgradeSound(false, disassemblePlatform.transform.position, 0);
            }
            else
            {
                float powerCost = disassemblePlatform.GetMendPowerCost(medingItem.itemId, medingItem.endurance, ItemService.GetMaxEndurance(medingItem));
                disassemblePlatform.CostPower(powerCost);

                disassemblePlatform.WorkSuccess();

                // Read before DoMend, which receives the item by ref and may change its endurance.
                bool isFirstMend = medingItem.endurance == 0;
                disassemblePlatform.DoMend(ref medingItem);

                if(mainPlayer is ICody)
                {
                    if(isFirstMend)
                    {
                        // Cody's extra max endurance applies only when the item had zero endurance
                        // before this mend.
                        CodyService.AddAdditionalMaxEnduranceFromReinforce(ref medingItem);
                    }
                }

                if (!InventoryService.TryReceiveTeamItem(medingItem))
                {
                    // A mended item the team cannot hold drops around this component's position,
                    // not the player's.
                    ItemService.DropItemAtCircleRandom(medingItem, transform.position);
                }

                // The mend event reports the member type of the worker, cast to IPlayer.
                EventService.TriggerMendItemEvent((worker as IPlayer).GetMemberType(), medingItem.itemId);

                disassemblePlatform.PlayUpgradeSound(true, disassemblePlatform.transform.position, 0);
            }

            disassemblePlatform.MainWorkerExit();
        }


        private async UniTask EnhanceAsync(CancellationToken token, IMainPlayer mainPlayer,
            ItemReference sourceItemRef, DisassemblePlatformBehaviour disassemblePlatform)
        {
            var enhancingItem = sourceItemRef.GetItemInfo();
            // Only one unit is taken from the stack, and the platform keeps the reference itself
            // as EnhancingItem until the job ends.
            sourceItemRef.ChangeCount(-1);
            disassemblePlatform.MainWorkerJoin(mainPlayer.Entity);
            disassemblePlatform.EnhancingItem = sourceItemRef;
            // CostMaterial returns what it took, which is refunded if the job is cancelled.
            var providedItems = disassemblePlatform.CostMaterial(enhancingItem, enhanceOptionKey);

            animationPlayer.SetAnchor(disassemblePlatform.AnlingAnchor);
            disassemblePlatform.PlayUpgradeSound(true, disassemblePlatform.transform.position, 1);

            animationPlayer.Play(default, mainPlayer);
            animationPlayer.GetComponent<TimelineLooper>().StartLoop();

            uint currentGameTotalSeconds = TimeService.GetGameTotalSeconds();

            var startTime = currentGameTotalSeconds;
            var time = 10 * DifficultyService.GetCraftTimeScale();
            time *= disassemblePlatform.GetEfficencyLevel() == 1 ? disassemblePlatform.GetDisassembleEfficencyRate() : 1;
            // Unlike disassembling and mending, time is not truncated here, so 10 times 1.25 gives
            // 750 game seconds before the speed rate.
            float duration = time * 60;
            float rate = mainPlayer.GetActionSpeedRate();
            if (mainPlayer is ICody)
            {
                rate *= CodyService.DisassembleMendEnhanceSpeedScale;
            }
            duration /= rate;

            float Progress = 0;
            IWorker worker = mainPlayer as IWorker;
            worker.WorkProgress = Progress;
            disassemblePlatform._Progress = Progress;
            while (Progress < 1f)
            {
                if (token.IsCancellationRequested) break;
                currentGameTotalSeconds = TimeService.GetGameTotalSeconds();
                Progress = (currentGameTotalSeconds - startTime) / duration;
                worker.WorkProgress = Progress;
                disassemblePlatform._Progress = Progress;
                await Task.Yield();
            }

            Progress = -1;
            worker.WorkProgress = Progress;
            disassemblePlatform._Progress = Progress;

            animationPlayer.GetComponent<TimelineLooper>().StopLoop(true).Forget();

            // On cancel, the taken materials and the enhancing item go back to the player, and no
            // power is charged.
            if (token.IsCancellationRequested)
            {
                disassemblePlatform.PlayUpgradeSound(false, disassemblePlatform.transform.position, 0);
                foreach(var i in providedItems)
                {
                    ItemService.ReturnItem(i, mainPlayer);
                }

                ItemService.ReturnItem(enhancingItem, mainPlayer);
            }
            else
            {
                float powerCost = disassemblePlatform.GetEnhanceItemPowerCost(enhancingItem.itemId);
                disassemblePlatform.CostPower(powerCost);

                // DoEnhance uses enhanceOptionKey as it stands now, which is the latest Enhance
                // call's key.
                disassemblePlatform.DoEnhance(ref enhancingItem, enhanceOptionKey);

                disassemblePlatform.WorkSuccess();

                if (!InventoryService.TryReceiveTeamItem(enhancingItem))
                {
                    ItemService.DropItemAtCircleRandom(enhancingItem, transform.position);
                }

                disassemblePlatform.PlayUpgradeSound(true, disassemblePlatform.transform.position, 0);
            }

            // The reference is cleared and the worker leaves on both outcomes.
            disassemblePlatform.EnhancingItem = ItemReference.Null;
            disassemblePlatform.MainWorkerExit();
        }
    }
}
