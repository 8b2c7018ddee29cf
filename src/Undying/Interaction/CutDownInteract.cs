/*
 * Provides a hold-to-cut option on tree roots. OnInteract decides between cutting bare-handed,
 * gated by HP when the CantUseTool buff is present, and cutting with an axe or chainsaw that has
 * enough endurance and bullets. It then pushes a command whose lazy task runs the cut and applies
 * its costs and outcome afterwards. During the cut, Progress follows the timeline's time, and its
 * setter writes each value through to the cached worker and tree root. OnHit forwards animation
 * hits to the cached tree root.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter;
using Undying.Inventory;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Undying.Interaction
{
    public class CutDownInteract : InteractOptionProvider, Actor.IInteractEffectSender
    {
        [FormerlySerializedAs("cutDown")]
        [SerializeField]
        private PlayableDirector axeCutDown;
        
        [SerializeField]
        private PlayableDirector chainsawCutDown;

        [SerializeField]
        private PlayableDirector freeHandCutDown;
        
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;
        
        [SerializeField]
        private FloatConstant freehandOperationCostHp;
        
        /// <summary>
        /// Assigned at the start of each cut. The Progress setter dereferences this and the tree
        /// root cache, so both must be set before Progress is written.
        /// </summary>
        private IWorker mainPlayerCache;

        private TreeRootBehaviour treeRootCache;

        private InteractTipGenerator _tipGenerator;
        
        public override bool IsHold => true;

        public override string Description => _tipGenerator.Result;

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_CutTree");
        }

        /// <summary>
        /// Values written: -1 before and after a cut, 0 to about 1 while cutting, -2 from Exit and
        /// -3 from HoldCancel. After a cancelled loop, -2 is immediately replaced by -1.
        /// </summary>
        private float _progress = -1f;
        
        public float Progress
        {
            get => _progress;
            private set
            {
                _progress = value;
                mainPlayerCache.WorkProgress = value;
                treeRootCache._Progress = Progress;
            }
        }

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // Any TreeRootBehaviour is accepted; the target is cached for Progress and OnHit.
            if (interactTarget is TreeRootBehaviour treeRoot)
            {
                treeRootCache = treeRoot;
                
                treeRootCache = treeRoot;
                
                _tipGenerator.MemberType = Service.CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.IsHold = IsHold;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_CutTree");

                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            var treeRoot = interactTarget as TreeRootBehaviour;
            if (!ReferenceEquals(treeRoot, null))
            {
                var mainPlayer = Service.CharacterService.GetMainPlayer();
                
                // 玩家看一下 徒手砍树
                var freeHandBuff = mainPlayer.GetBuff("CantUseTool");
                // The presence of the CantUseTool buff alone decides a bare-handed cut; no tool is
                // searched for in that case.
                var freeHand = freeHandBuff != null;
                string symptomId = string.Empty;
                var level = SymptomLevelType.Low;

                if (freeHand)
                {
                    symptomId = freeHandBuff.BuffSource;
                    // Blocks when HP is at or below the cost. With a cost of 10, HP 10 is refused,
                    // while HP 11 is allowed and leaves 1 after the cut.
                    if (mainPlayer.GetAttributeValue("Hp") <= freehandOperationCostHp.Value)
                    {
                        level = Service.AnlingService.GetBuffSourceLevel(freeHandBuff);
                        var symptomTitle = Service.AnlingService.GetSymptomTitle(symptomId, level);
                        var icon = Service.AnlingService.GetSymptomIcon(symptomId);
                        Service.UIService.ShowInformWithSprite("BuffBanBehavior",
                            new []{ symptomTitle }, icon);
                        return;
                    }
                }

                ItemReference toolItem = ItemReference.Null;
                if (!freeHand)
                {
                    var enduranceCost = treeRoot.CalculateEnduranceCost();
                    var bulletCost = treeRoot.CalculateChainsawBulletCost();

                    var hasAxe =
                        mainPlayer.FindToolWithItemId("Item_Weapon_Melee_Axe_T01", 
                            enduranceCost, out var axeExhaustedItem);
                
                    bool hasChainsaw = false;
                    ItemReference chainsawExhaustedItem = ItemReference.Null;
                    // The chainsaw is considered only for an IAnling main player. The first
                    // common-inventory slot with enough bullets and endurance is used.
                    if (mainPlayer is IAnling)
                    {
                        var queryList = Service.InventoryService.CommonInventory.BeginQuery()
                            .Where(x =>
                            {
                                return !x.IsEmpty() && x.GetItemId() == "Item_Weapon_Melee_Chainsaw_T01" &&
                                       GeneralMagazine.GetItemBulletCount(x.GetItem()) >= bulletCost &&
                                       x.GetEndurance() >= enduranceCost;
                            }).EndQuery();

                        if (queryList.Count > 0)
                        {
                            hasChainsaw = true;
                            chainsawExhaustedItem = queryList[0];
                        }
                    }

                    if (!hasAxe && !hasChainsaw)
                    {
                        var toolName = Service.ItemService.GetItemName("Item_Weapon_Melee_Axe_T01");
                        // The bubble names only the axe, even when a chainsaw would also have
                        // worked.
                        DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(), 
                            new[] {toolName});
                        return;
                    }
                    
                    // 设置默认使用道具
                    var togetther = Service.ItemService.GetGroupPreferredItem("CutWood");
                    
                    // The group's preferred item wins when it is available; otherwise the axe is
                    // chosen over the chainsaw.
                    if (hasAxe && togetther == axeExhaustedItem.ItemId)
                    {
                        toolItem = axeExhaustedItem;
                    }
                    else if (hasChainsaw && togetther == chainsawExhaustedItem.ItemId)
                    {
                        toolItem = chainsawExhaustedItem;
                    }
                    else
                    {
                        toolItem = hasAxe ? axeExhaustedItem : chainsawExhaustedItem;
                    }
                }

                // The same source is handed to the command as CancelTokenSource, so cancelling the
                // command also cancels the token the cut polls.
                var token = tokenSource.Token;
                var command = new LearnableInterruptableGeneralCommand(mainPlayer, treeRoot.Entity)
                {
                    CommandType = "InteractData_CutTree",
                    LazyTask = UniTask.Lazy((async () =>
                    {
                        await CutDownTreeRootAsync(mainPlayer, treeRoot, toolItem, freeHand, token);
                        // Cleared after the cut so later OnHit calls do nothing.
                        treeRootCache = null;
                        if (!token.IsCancellationRequested)
                        {
                            if (freeHand)
                            {
                                var cost = freehandOperationCostHp.Value;
                                mainPlayer.AddAttributeValue("Hp", -cost);
                                Service.AnlingService.ShowReduceHpInform(symptomId, level, cost);
                            }
                            else
                            {
                                // Costs are recomputed and applied only after an uncancelled cut,
                                // so a cancelled cut costs no HP, endurance or bullets.
                                var enduranceCost = treeRoot.CalculateEnduranceCost();
                                var bulletCost = 0;
                                if (toolItem.ItemId == "Item_Weapon_Melee_Chainsaw_T01")
                                {
                                    bulletCost = treeRoot.CalculateChainsawBulletCost();
                                }
                                toolItem.ChangeEndurance(- enduranceCost);
                                if (toolItem.ItemId == "Item_Weapon_Melee_Chainsaw_T01")
                                {
                                    GeneralMagazine.CostItemBullet(toolItem.GetItemInfo(), bulletCost);
                                }
                            }

                            // 砍树结束，并掉落额外物品
                            var additionalValue = Service.ItemService.CalculateLoggingAdditionalOutputCount(toolItem.GetItemInfo());
                            treeRoot.PlayerCutDownFinish(additionalValue);
                            Service.EventService.TriggerInteract("InteractData_CutTree", mainPlayer.GetMemberType().ToString());
                        }
                        else
                        {
                            // A cancelled cut reports failure to the tree root instead of
                            // finishing it.
                            treeRoot.PlayerCutDownFail();
                        }
                        
                    })),
                    CancelTokenSource = tokenSource,
                };

                if (mainPlayer.CheckCanPushCommand(command))
                {
                    mainPlayer.PushCommand(command);
                }
            }
        }
        
        private async UniTask CutDownTreeRootAsync(IMainPlayer mainPlayer, TreeRootBehaviour treeRoot, 
            ItemReference toolItem, bool freeHand, CancellationToken token)
        {
            mainPlayerCache = mainPlayer as IWorker;

            treeRoot.PlayerCutDownStart(mainPlayerCache);
            
            if (!freeHand)
            {
                // The tool stays locked for the whole cut and is unlocked after the loop, on both
                // the completed and the cancelled paths.
                toolItem.Lock();
            }
            
            // A bare-handed cut uses its own timeline. Otherwise the axe item id picks the axe
            // timeline, and every other tool gets the chainsaw timeline.
            animationPlayer.SetDirector(freeHand ? freeHandCutDown : toolItem.ItemId == "Item_Weapon_Melee_Axe_T01" ? axeCutDown : chainsawCutDown);
            
            //精灵转向
            await mainPlayer.RotateToAsync(treeRoot.transform.position, token);

            animationPlayer.Play(token, mainPlayer);
            animationPlayer.SetSpeed(mainPlayer.GetActionSpeedRate());
            
            Progress = 0;

            // Polled once per yielded frame. On cancellation, Exit stops the animation before the
            // loop breaks.
            while (Progress < 1f)
            {
                if (token.IsCancellationRequested)
                {
                    Exit();
                    
                    break;
                }

                Progress = GetAnimationProgress();

                await Task.Yield();
            }

            Progress = -1f;
            
            if (!freeHand)
            {
                toolItem.Unlock();
            }

            animationPlayer.Stop();
        }
        
        public void OnHit()
        {
            // Unity's implicit bool check is false for a null or destroyed tree root.
            if (treeRootCache)
            {
                treeRootCache.OnAnmiationAttack();
            }
        }

        private void Exit()
        {
            Progress = -2f;

            animationPlayer.Stop();
        }
        
        /// <summary>
        /// When no progress has been made yet, exits at once. Otherwise it jumps the timeline to
        /// half a second before its end and waits until animation progress leaves the 0 to 0.98
        /// range, then stops and cancels the current command.
        /// </summary>
        private async Task HoldCancel()
        {
            var command = mainPlayerCache;
            if (command is IMainPlayer mainPlayer)
            {
                if (Progress == 0f)
                {
                    Exit();
                    mainPlayer.CancelCurrentCommand();
                    return;
                }

                Progress = -3f;
                animationPlayer.Director.time = animationPlayer.Director.duration - 0.5;
                while (animationPlayer.GetProgress() > 0 && animationPlayer.GetProgress() < 0.98f)
                {
                    await Task.Yield();
                }

                animationPlayer.Stop();

                mainPlayer.CancelCurrentCommand();
            }
        }

        private float GetAnimationProgress()
        {
            // The cut counts as complete at 90% of the timeline. Example: with a 2-second
            // timeline, time 1.8 gives 1.8 / 1.8 = 1.
            return (float)(animationPlayer.Director.time / (animationPlayer.Director.duration * 0.9f));
        }

        public void InteractEffectSend(int type)
        {
        }
    }
}
