/*
 * Runs a crafting job at a craft platform as a character command. CraftCommand holds the recipe,
 * count and power choice and works out the duration. TaskBasedCraftCommand maps the state of a
 * UniTask onto Running, Completed and Aborted. MainCharacterCraftCommand starts that task in
 * BeforeAccept and cancels it in OnAbort. The task takes the materials and drives the animation
 * and progress until the duration has passed. It then either returns the materials on cancel or
 * pays power, hands out the outputs and fires events, and in both cases it releases the platform.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using Object = UnityEngine.Object;

namespace Undying
{
    public abstract class CraftCommand : CharacterCommandBase , ICraftCommand
    {
        protected readonly ICraftPlatform _CraftPlatform;
        protected readonly string _RecipeId;
        protected readonly bool _CostPower;
        protected readonly int _CraftCount;

        public int CraftCount => _CraftCount;
        /// <summary>
        /// Total number of items the recipe yields for _CraftCount crafts, summed over every output
        /// entry the platform returns.
        /// </summary>
        public int CraftItemCount => _CraftPlatform.GetGivePlayerNormalItem(_RecipeId, _CraftCount).Sum(x => x.count);
        public bool CostPower => _CostPower;

        /// <summary>
        /// The platform duration is divided by the owner's action speed rate times a scale for the
        /// platform type, then halved when power is used. Example: base 60, rate 1.2 and tool scale
        /// 1.5 give 60 / 1.8 ≈ 33.3, or 16.7 with power. Platform types outside the three cases
        /// keep the plain action speed rate.
        /// </summary>
        public float Duration
        {
            get
            {
                var duration = _CraftPlatform.GetCraftDuration(_RecipeId, _CraftCount, _CostPower);
                
                var rate = Owner.GetActionSpeedRate();
                switch (_CraftPlatform.PlatformType)
                {
                        case CraftPlatformType.Tool:
                            rate *= CodyService.ToolCraftSpeedScale;
                            break;
                        case CraftPlatformType.Medicine:
                            rate *= CodyService.MedicineCraftSpeedScale;
                            break;
                        case CraftPlatformType.Food:
                            rate *= CodyService.CookSpeedScale;
                            break;
                }
                
                duration /= rate;
                duration *= _CostPower ? .5f : 1;
                return duration;
            }
        }

        public CraftCommand(IPlayer owner, GameObject targetGameObject, ICraftPlatform craftPlatform, string recipeId, bool costPower, int craftCount)
            : base(owner, targetGameObject)
        {
            _CraftPlatform = craftPlatform;
            _RecipeId = recipeId;
            _CostPower = costPower;
            _CraftCount = craftCount;
        }
    }

    public class TaskBasedCraftCommand : CraftCommand
    {
        protected UniTask Task { get; set; }
        public override bool Running => Task.Status == UniTaskStatus.Pending;
        public override bool Completed => Task.Status == UniTaskStatus.Succeeded;
        /// <summary>
        /// Cancellation counts as an abort, because CraftAsync ends with
        /// ThrowIfCancellationRequested and that leaves the task Canceled rather than Succeeded.
        /// </summary>
        public override bool Aborted => Task.Status == UniTaskStatus.Faulted || Task.Status == UniTaskStatus.Canceled;
        
        public TaskBasedCraftCommand(IPlayer owner, GameObject targetGameObject, ICraftPlatform craftPlatform, string recipeId, bool costPower, int craftCount)
            : base(owner, targetGameObject, craftPlatform, recipeId, costPower, craftCount)
        {

        }
    }

    public class MainCharacterCraftCommand : TaskBasedCraftCommand, ILearnableCommand, IAssistableCommand, IInterruptableCommand
    {
        private CancellationTokenSource _tokenSource;
        private IMainPlayer _mainPlayer;
        private TimelineAnimationPlayerV2 _animationPlayer;
        
        public string StudyKey => _CraftPlatform.InteractId;
        
        public bool Assistable => true;
        public (Vector3 position, Vector3 forward) AssistAnchor => (_CraftPlatform.CodyAnchor.position, _CraftPlatform.CodyAnchor.forward);
        /// <summary>
        /// Set by OnPartnerJoin and never cleared in this class; when true, the craft interact
        /// entries are tagged "Both" instead of the player's member type.
        /// </summary>
        public bool PartnerJoined { get; private set; } = false;
        
        public void OnPartnerJoin() => PartnerJoined = true;

        public string CommandId => _CraftPlatform.InteractId;

        public MainCharacterCraftCommand(IPlayer owner, GameObject targetGameObject, 
            IMainPlayer mainPlayer, ICraftPlatform craftPlatform, string recipeId, bool costPower, int craftCount,
            TimelineAnimationPlayerV2 animationPlayer) 
            : base(owner, targetGameObject, craftPlatform, recipeId, costPower, craftCount)
        {
            _mainPlayer = mainPlayer;
            _animationPlayer = animationPlayer;
        }

        public CraftPlatformType PlatformType => _CraftPlatform.PlatformType;

        protected override void BeforeAccept()
        {
            _tokenSource = new CancellationTokenSource();
            // Calling CraftAsync runs it synchronously up to its first await, so materials are
            // taken and the platform is marked busy inside BeforeAccept. Duration is truncated to
            // int here, so 16.7 becomes 16.
            Task = CraftAsync(_mainPlayer, _CraftPlatform, _RecipeId, _CostPower, _CraftCount, (int)Duration, _tokenSource.Token);
        }

        protected override void OnAbort()
        {
            base.OnAbort();
            // The ?. skips the cancel when no source exists yet; a cancel sends CraftAsync down
            // its refund branch.
            _tokenSource?.Cancel();
        }

        /// <summary>
        /// 制作流程：
        /// 1.消耗原料
        /// 2.角色播制作动画
        /// 3.等待一定步骤（耗时
        /// 4.生成产品
        /// </summary>
        private async UniTask CraftAsync(IMainPlayer mainPlayer, ICraftPlatform craftPlatform, string recipeId, bool costPower, int craftCount, int duration, CancellationToken token)
        {
            // Materials are taken before any waiting. The out array is kept so the cancel branch
            // can give back the same items and HandleWaterBottle can inspect them.
            craftPlatform.ProvideMaterials(recipeId, craftCount, out var materials);
            craftPlatform.MainWorkerJoin(mainPlayer as IWorker, craftCount);
            craftPlatform.CraftingRecipeId = recipeId;
            craftPlatform.CraftingCount = craftCount;
            // The animation runs as a separate Task. This loop checks it once per frame and stops
            // checking as soon as cancellation is requested, even if that task is still running.
            var playerTask = PlayerCraftAnimation(craftPlatform, mainPlayer, duration, token);
            while (!playerTask.IsCompleted)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                await UniTask.Yield();
            }

            // On cancel no power is paid and no outputs are made; each material taken goes back to
            // the crafting player.
            if (token.IsCancellationRequested)
            {
                _animationPlayer.Stop();
                foreach (var item in materials)
                {
                    ItemService.ReturnItem(item, mainPlayer);
                }
            }
            else
            {
                if (costPower)
                {
                    var cost = craftPlatform.GetCraftPowerCost(recipeId, craftCount);
                    craftPlatform.CostPower(cost);
                }

                HandleWaterBottle(materials);
                var outputs = craftPlatform.GetGivePlayerNormalItem(recipeId, craftCount);
                craftPlatform.CraftSuccess();

                if (mainPlayer is ICody)
                {
                    // Only for an ICody crafter, each output's max endurance is adjusted before it
                    // reaches the inventory.
                    ModifiesMaxEndurance(outputs);
                }

                // 将产物放入背包
                foreach (var output in outputs)
                {
                    if (InventoryService.TryReceiveTeamItem(output))
                    {
                        Debug.Log("操作者背包放入物品" + output.itemId);
                    }
                    else
                    {
                        // Items the team inventory refuses are dropped at a random point around
                        // the crafter.
                        ItemService.DropItemAtCircleRandom(output, mainPlayer.Position, 1);
                    }
                }

                // 触发制作交互词条
                for (int i = 0; i < craftCount; i++)
                {
                    // Fires one interact entry per crafted unit, so a craftCount of 3 fires three
                    // times.
                    EventService.TriggerInteract(InteractService.GetCraftInteractId(craftPlatform),
                        PartnerJoined ? "Both" : (mainPlayer.GetMemberType() + ""));
                }

                // 制作成功后的事件
                if (mainPlayer is IAnling)
                {
                    // Reports the first output's item id with the count summed over all outputs;
                    // outputs {A x2, A x1} give (A, 3).
                    EventService.TriggerAnlingCraftEvent(outputs[0].itemId, outputs.Sum(x => x.count));
                }
                else if (mainPlayer is ICody)
                {
                    EventService.TriggerCodyCraftEvent(outputs[0].itemId, outputs.Sum(x => x.count));
                }
            }

            // Runs on both branches, so the recipe id and count are cleared and the worker leaves
            // before the cancel is rethrown below.
            craftPlatform.MainWorkerExit();
            craftPlatform.CraftingRecipeId = null;
            craftPlatform.CraftingCount = 0;
            token.ThrowIfCancellationRequested();
        }

        private async Task PlayerCraftAnimation(ICraftPlatform craftPlatform, IMainPlayer mainPlayer, float duration, CancellationToken token)
        {
            _animationPlayer.Play(token, mainPlayer);
            _animationPlayer.StartLoop();
            // Progress is written both to the worker and to the platform's IProgressReader
            // component, starting at 0.
            var reader = craftPlatform.GameObject.GetComponent<IProgressReader>();
            var progress = 0f;
            var worker = mainPlayer as IWorker;
            worker.WorkProgress = progress;
            reader._Progress = progress;
            
            var timer = 0;
            // Each step adds the game-time delta, truncated to int, to timer and divides by
            // duration. With duration 16 and deltas of 4, progress reaches 1.0 after four steps. A
            // duration of 0 ends the loop after the first step.
            while (progress < 1)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }
                var gameDeltaTime = await GameTask.GameTimeTicks();
                timer += (int)gameDeltaTime;
                progress = timer / duration;
                worker.WorkProgress = progress;
                reader._Progress = progress;
            }

            // Both progress values become -1 whether the loop finished or was cancelled. Awaiting
            // StopLoop means this task, and so CraftAsync's polling, completes only after the loop
            // animation stops.
            progress = -1;
            worker.WorkProgress = progress;
            reader._Progress = progress;
            await _animationPlayer.StopLoop(true);
        }

        /// <summary>
        /// For each potable water entry provided, the main player receives the same count of empty
        /// bottles, and bottles that don't fit are dropped around that player. It targets
        /// CharacterService's main player, not the crafter passed to CraftAsync.
        /// </summary>
        public static void HandleWaterBottle(ItemInfo[] providedItems)
        {
            var player = CharacterService.GetMainPlayer();
            foreach (var item in providedItems)
            {
                if (item.itemId == "Item_Food_Water_Potable_T01")
                {
                    var bottle = ItemService.CreateItemInfo("Item_Material_EmptyBottle_T01", item.count);
                    if (!player.TryReceiveItem(bottle, out _))
                    {
                        ItemService.DropItemAtCircleRandom(bottle, player.Position, 1, true);
                    }
                }
            }
        }

        private static void ModifiesMaxEndurance(ItemInfo[] outputs)
        {
            for (int i = 0; i < outputs.Length; ++i)
            {
                // Passed by ref, so whatever CodyService changes lands in the array element that
                // is later put into the inventory.
                CodyService.AddAdditionalMaxEnduranceFromDurable(ref outputs[i]);
            }
        }

        public bool CanManualInterrupt => true;
    }
}
