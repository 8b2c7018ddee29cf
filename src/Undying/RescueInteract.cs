/*
 * Offers rescue of a downed target, paid for with one medicine item. CheckInteract accepts rescue
 * targets that need rescuing, sets the tip for player targets and refreshes HaveCount. OnInteract
 * queries the common inventory with the rescue filter and shows a need-item bubble when nothing
 * matches; otherwise it queues a command. RescueAsync takes the medicine, builds a RescueContext,
 * turns toward the target and plays the timeline while reporting progress to the target, then
 * completes or cancels the context.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class RescueInteract : InteractOptionProvider, IInteractItemProvider
    {
        [SerializeField] 
        private TimelineAnimationPlayerV2 animationPlayer;
        /// <summary>
        /// Allocated once in Start and refilled by each query through EndQueryNoAlloc.
        /// </summary>
        private List<ItemReference> _queryResult;
        public InteractItemProvideType Type => InteractItemProvideType.Medical;
        /// <summary>
        /// Has no initialiser, so it is always false and counts use the plain item id.
        /// </summary>
        public bool IsGroup { get; }
        public string NeedItemId => "Item_Medicine_External_T01";
        public int NeedCount => 1;
        public float EnduranceCost { get; }
        public string NeedItemId2 { get; }
        public int NeedCount2 { get; }
        public string NeedItemId3 { get; }
        public int NeedCount3 { get; }
        public bool UseHomeResource { get; }
        public bool Active => true;

        public int[] HaveCount => itemHaveCount;
        private int[] itemHaveCount = new int[3];

        /// <summary>
        /// Counts each slot until the first empty id, which is still counted before the loop
        /// breaks; only slot 0 has an id here.
        /// </summary>
        public void SetHaveItemCount(string[] storageLevels = null)
        {
            for (int i = 0; i < 3; i++)
            {
                string item = i switch
                {
                    0 => NeedItemId,
                    1 => NeedItemId2,
                    2 => NeedItemId3,
                    _ => null
                };
                
                itemHaveCount[i] = IsGroup 
                    ? InventoryService.GetInventoryItemCountWithGroupId(item, storageLevels)
                    : InventoryService.GetInventoryItemCount(item);
                
                if(string.IsNullOrEmpty(item))
                    break;
            }
        }

        protected override string ButtonString => "FirstAction";

        private InteractTipGenerator _tipGenerator = new InteractTipGenerator();
        public override string Description => _tipGenerator.Result;
        
        private void Start()
        {
            _queryResult = new List<ItemReference>();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IRescueTarget rescueTarget)
            {
                if (!rescueTarget.NeedBeRescued)
                {
                    return false;
                }
                
                // The tip is set only when the target is a player; for other targets it keeps its
                // previous values.
                if (rescueTarget is IPlayer player)
                {
                    _tipGenerator.MemberType = player.GetMemberType();
                    _tipGenerator.Term = "InteractData_SaveLife";
                }
                
                SetHaveItemCount();
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IRescueTarget rescueTarget)
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();

                if (mainPlayer is IRescuer rescuer)
                {
                    // If CommonInventory is null the whole query is skipped, and the count check
                    // below sees whatever the list already held.
                    InventoryService.CommonInventory?
                        .BeginQuery()
                        .Where(InventoryUtils.RescueItemFilter)
                        .EndQueryNoAlloc(_queryResult);
                    
                    if (_queryResult.Count == 0)
                    {
                        DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(), ItemService.GetItemName("Item_Medicine_External_T01"));
                        return;
                    }

                    string cmdType = "Rescue";
                    InterruptableGeneralCommand cmd =
                        new InterruptableGeneralCommand(mainPlayer, (rescueTarget as MonoBehaviour).gameObject)
                        {
                            CommandType = cmdType,
                            CancelTokenSource = tokenSource,
                            LazyTask = UniTask.Lazy(() => RescueAsync(rescuer, rescueTarget, tokenSource.Token))
                        };

                    if (mainPlayer.CheckCanPushCommand(cmd))
                    {
                        mainPlayer.PushCommand(cmd);
                    }
                }
            }
        }

        private async UniTask RescueAsync(IRescuer rescuer, IRescueTarget rescueTarget, CancellationToken token)
        {
            // The medicine is taken from the inventory before any animation and attached to the
            // context as the rescue tool.
            InventoryService.TryProvideInventoryItem("Item_Medicine_External_T01", 1, null, out var item);
            
            RescueContext rescueContext = new RescueContext(rescueTarget, rescuer);
            rescueContext.SetRescueToolItem(item);
            
            if (rescuer is IMainPlayer player)
            {
                await player.RotateToAsync(((MonoBehaviour)rescueTarget).transform.position, token);
            }

            // The animation is not awaited; the loop below polls Playing and reports progress each
            // frame.
            animationPlayer.Play(token, rescuer as IMainPlayer).Forget();

            while (animationPlayer.Playing)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }
                rescueTarget.UpdateRescueProgress(animationPlayer.GetProgress());
                await UniTask.Yield();
            }
            
            // The context completes only when the animation ended without cancellation; on cancel
            // it is cancelled and the target's progress is reset to 0.
            if(!token.IsCancellationRequested)
                rescueContext.Complete();
            else
            {
                rescueContext.Cancel();
                rescueTarget.UpdateRescueProgress(0);
            }
        }
    }
}
