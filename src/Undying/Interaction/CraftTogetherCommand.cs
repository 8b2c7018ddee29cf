/*
 * Runs a two-person craft as one asynchronous task that is built in BeforeAccept, with its own
 * cancellation source that OnAbort cancels. The task takes materials, registers the main player as
 * the platform's worker and walks them to the anchor. It then plays a looping animation while
 * progress advances by game ticks over the craft duration, which is halved when power is spent.
 * When the loop ends, a cancelled craft returns every provided item to the main player. A
 * completed craft charges power, handles water bottles, grants the items and fires the two-person
 * craft event.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using UnityEngine;

namespace Undying.Interaction
{
    public class CraftTogetherCommand : TaskBasedCraftCommand
    {
        private readonly IMainPlayer _mainPlayer;
        
        private readonly IPartner _partner;

        private readonly ICraftPlatform _craftPlatform;

        private readonly string _recipeId;

        private readonly bool _costPower;

        private readonly int _craftCount;
        
        private readonly TimelineAnimationPlayerV2 _animationPlayer;

        /// <summary>
        /// Stays null until BeforeAccept runs, which is why OnAbort uses a null-conditional cancel.
        /// </summary>
        private CancellationTokenSource _tokenSource;

        public CraftTogetherCommand(GameCharacter.Player.IPlayer owner, GameObject targetGameObject,
            IMainPlayer mainPlayer, IPartner partner, ICraftPlatform craftPlatform, string recipeId, bool costPower,
            int craftCount, TimelineAnimationPlayerV2 animationPlayer) : base(owner, targetGameObject, craftPlatform,
            recipeId, costPower, craftCount)
        {
            _mainPlayer = mainPlayer;
            _partner = partner;
            _craftPlatform = craftPlatform;
            _recipeId = recipeId;
            _costPower = costPower;
            _craftCount = craftCount;
            _animationPlayer = animationPlayer;
        }

        protected override void BeforeAccept()
        {
            // The source is cancelled when the command is aborted; the refund branch below depends
            // on cancellation reaching the token.
            _tokenSource = new CancellationTokenSource();
            var token = _tokenSource.Token;
            // Calling the async method runs it synchronously up to its first await, so materials
            // are taken and the worker joins as soon as BeforeAccept runs.
            Task = CraftTogetherAsync(_mainPlayer, _partner, _craftPlatform, _recipeId, _costPower, _craftCount, token);
        }

        protected override void OnAbort()
        {
            base.OnAbort();
            _tokenSource?.Cancel();
        }

        private async UniTask CraftTogetherAsync(IMainPlayer mainPlayer, IPartner partner, ICraftPlatform craftPlatform, string recipeId, bool costPower, int craftCount, CancellationToken token)
        {
            // If materials cannot be provided, the craft ends here without touching any platform
            // state.
            if (!craftPlatform.ProvideMaterials(recipeId, craftCount, out var providedItems))
            {
                Debug.LogError("无法提供原材料,终止合成");
                return;
            }

            craftPlatform.MainWorkerJoin(mainPlayer as IWorker, craftCount, false, false);
            craftPlatform.CraftingRecipeId = recipeId;
            craftPlatform.CraftingCount = craftCount;

            var dest = craftPlatform.AnlingAnchor;
            await mainPlayer.MoveTo(dest.position, 3f, 0.5f, token);

            float duration = craftPlatform.GetCraftDuration(recipeId, craftCount, false);
            // Example: a duration of 20 becomes 10 when power is spent.
            duration *= costPower ? 0.5f : 1.0f;

            await PlayerCraftAnimation(craftPlatform, mainPlayer, duration, token);
            // Exiting before the branch releases the worker on both the cancelled path and the
            // completed path.
            craftPlatform.MainWorkerExit();

            // Cancellation is checked only after the animation has stopped. On this path no power
            // is charged and no result item is given.
            if (token.IsCancellationRequested)
            {
                foreach (var itemInfo in providedItems)
                {
                    Service.ItemService.ReturnItem(itemInfo, mainPlayer);
                }
            }
            else
            {
                if (costPower)
                {
                    float costVal = craftPlatform.GetCraftPowerCost(recipeId, craftCount);
                    craftPlatform.CostPower(costVal);
                }
            
                MainCharacterCraftCommand.HandleWaterBottle(providedItems);

                craftPlatform.GetGivePlayerNormalItem(recipeId, craftCount);
                craftPlatform.CraftSuccess();
            
                Service.EventService.TriggerInteract("InteractData_Craft_TwoPerson_Tip", "Both");
            }
        }

        private async Task PlayerCraftAnimation(ICraftPlatform craftPlatform, IMainPlayer mainPlayer, float duration, CancellationToken token)
        {
            _animationPlayer.Play(token, mainPlayer);
            _animationPlayer.StartLoop();

            // Progress is mirrored to both the main player as a worker and the platform's progress
            // reader on every tick.
            var reader = craftPlatform.GameObject.GetComponent<IProgressReader>();

            var progress = 0f;
            (mainPlayer as IWorker).WorkProgress = progress;
            reader._Progress = progress;
            int timer = 0;
            // Progress is accumulated ticks divided by duration. With a duration of 10 and ticks
            // of 4, it reads 0.4, 0.8, then 1.2, so the final value can exceed 1. A zero duration
            // gives infinity or NaN on the first tick, and either one ends the loop.
            while (progress < 1f)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                uint deltaTime = await GameTask.GameTimeTicks();

                timer += (int)deltaTime;
                progress = timer / duration;
                (mainPlayer as IWorker).WorkProgress = progress;
                reader._Progress = progress;
            }

            // -1 is written after the loop whether it finished or was cancelled.
            progress = -1f;
            (mainPlayer as IWorker).WorkProgress = progress;
            reader._Progress = progress;

            // Awaiting the loop-out means the worker exit and rewards happen only after it
            // finishes.
            await _animationPlayer.StopLoop(true);
        }
    }
}
