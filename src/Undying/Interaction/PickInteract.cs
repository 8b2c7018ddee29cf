/*
 * Offers picking up world objects as an interaction for the main player, plus a second option that
 * picks up loose item instances one at a time or through a window. CheckInteract filters a target
 * and caches it along with the prompt data. OnInteract runs gate checks first: a pick-blocking
 * buff, then whether the team can hold the item. It then wraps the async pick routine in a command
 * that the player runs later. The routine picks a timeline by animation type, anchors the player
 * or walks them to the anchor, plays the animation, and applies the pick only if the token is
 * still uncancelled. HandlePlayerPickItem is a static helper that moves an item instance's stack
 * into inventory.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying;
using Undying.Actor;
using Random = UnityEngine.Random;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Sirenix.Serialization;
using UnityEngine.Playables;
using Debug = UnityEngine.Debug;

namespace Undying.Interaction
{
    /// <summary>
    /// Accepts pickable targets that are not item instances; item instances are offered by
    /// PickItemAroundInteract, which delegates back here.
    /// </summary>
    public class PickInteract : InteractOptionProvider, IInteractItemCollector
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        [SerializeField]
        private PlayableDirector standPickDirector;

        [SerializeField]
        private PlayableDirector crouchPickDirector;

        /// <summary>
        /// Set only by a successful CheckInteract, never by OnInteract, so the collector properties
        /// below describe the last accepted target.
        /// </summary>
        IPickable _pickTargetCache;

        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;

        public override bool SneakCanInteract => true;

        public bool IsInteractingCollectorItem => _pickTargetCache is ICollector;

        /// <summary>
        /// Gives -1 when the cached target is not an ICollector, which includes the null cache
        /// before any target was accepted.
        /// </summary>
        public float GetCollectorMaximumProgress => _pickTargetCache is ICollector ? (_pickTargetCache as ICollector).MaximumProgress : -1f;

        public float GetCollectorCurrentProgress => _pickTargetCache is ICollector ? (_pickTargetCache as ICollector).CurrentProgress : -1f;

        private void Start()
        {
            // Created in Start, so Description and CheckInteract depend on Start having run before
            // they are called.
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is IPickable pickable)
                return InteractService.GetMainPlayerInteractButton(pickable.InteractId);
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IPickable pickable)
            {
                // Item instances are rejected before any other test, so they never reach the
                // cache.
                if (pickable is IItemInstance)
                    return false;

                if (!pickable.CanBePick)
                    return false;

                if (pickable.Picked)
                    return false;

                // Caching happens only after every check passes, so a rejected target leaves the
                // previous target and prompt in place.
                _pickTargetCache = pickable;
                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_pickTargetCache.InteractId);
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is not IPickable pickable) return;

            var mainPlayer = CharacterService.GetMainPlayer();
            // The "CantPick" buff only blocks picking for IMainPlayerAnling players on targets
            // flagged AffectedBySymptom; the banner gets the buff source and its level, and no
            // command is queued.
            if (mainPlayer is IMainPlayerAnling && pickable.AffectedBySymptom)
            {
                var buff = mainPlayer.GetBuff("CantPick");
                if (buff != null)
                {
                    string source = buff.BuffSource;
                    var level = AnlingService.GetBuffSourceLevel(buff);
                    UIService.ShowBanBehaviorInform(source, level);
                    return;
                }
            }

            // Targets whose item is ItemInfo.Null skip the capacity test; otherwise a receivable
            // count of zero for that item id stops the pick before any movement or animation.
            if (!pickable.Item.Equals(ItemInfo.Null) && InventoryService.GetTeamCanReceiveItemCount(pickable.Item.itemId) == 0)
            {
                DialogueService.ShowBagFullBubble(mainPlayer.GetMemberType());
                return;
            }

            // The command owns this new source, and PickAsync watches its token, so cancelling the
            // command stops the walk, turn and animation.
            var ac = new CancellationTokenSource();
            // UniTask.Lazy defers creating PickAsync until the command awaits it, so nothing runs
            // if the push check below refuses the command.
            var command = new InterruptableGeneralCommand(mainPlayer, pickable.Entity)
            {
                CommandType = "InteractData_Pick",
                LazyTask = UniTask.Lazy(() => PickAsync(mainPlayer, pickable, ac.Token)),
                CancelTokenSource = ac
            };

            if (mainPlayer.CheckCanPushCommand(command))
            {
                mainPlayer.PushCommand(command);
            }
        }


        /// <summary>
        /// The order of steps is director, robot toy preparation, positioning, then playback; the
        /// pick itself only happens after playback returns.
        /// </summary>
        private async UniTask PickAsync(IMainPlayer mainPlayer, IPickable pickable, CancellationToken token)
        {
            try
            {
                SetAnimation(pickable);

                if (pickable is RobotToyBehaviour robotToyBehaviour)
                {
                    robotToyBehaviour.GetReadyForPick();
                }
                
                // With ForceGoToAnchor, the animation player is given the anchor directly.
                // Otherwise the anchor is cleared and the player walks to the anchor position and
                // turns to face it before playback.
                if (pickable.ForceGoToAnchor)
                {
                    animationPlayer.SetAnchor(pickable.Anchor);
                }
                else
                {
                    animationPlayer.SetAnchor(null);
                    var position = pickable.Anchor.position;
                    await mainPlayer.MoveTo(position, 3f, 1f, token);
                    await mainPlayer.RotateToAsync(position, token);
                }
                
                await animationPlayer.Play(token, mainPlayer);
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown, so any failure in the awaits skips the
                // pick step below and reaches the command.
                Console.WriteLine(e);
                throw;
            }

            if (!token.IsCancellationRequested)
            {
                // A false result from OnPick is shown as a full-bag bubble, but the experience
                // step below still runs.
                if (!pickable.OnPick(mainPlayer as IWorker))
                {
                    DialogueService.ShowBagFullBubble(mainPlayer.GetMemberType());
                }

                // Only item instances with PickAddExp fire the interact event; Cody players also
                // fire the trap put-away event.
                if (pickable is IItemInstance item)
                {
                    if (item.PickAddExp)
                    {
                        EventService.TriggerInteract(pickable.InteractId, mainPlayer.GetMemberType().ToString());

                        if (mainPlayer is ICody)
                        {
                            EventService.TriggerCodyPutAwayTrapEvent();
                        }
                    }
                }
            }
            else
            {
                // The awaits returned but the token was cancelled, so playback is stopped and
                // nothing is picked.
                animationPlayer.Stop();
            }
        }

        private void SetAnimation(IPickable pickable)
        {
            // Any other animation type keeps whichever director was set last.
            switch (pickable.AnimationType)
            {
                case PickAnimationType.Stand:
                    animationPlayer.SetDirector(standPickDirector);
                    break;
                case PickAnimationType.Crouch:
                    animationPlayer.SetDirector(crouchPickDirector);
                    break;
            }
        }

        /// <summary>
        /// Tries to store the whole stack and branches on what is left. Stack of 5 and room for 0:
        /// the remainder equals the item, so the method returns false and leaves the instance
        /// untouched. Room for 5: the remainder is ItemInfo.Null, so OnPicked runs and the method
        /// returns true. Room for 3: the instance keeps the 2-stack remainder and the method
        /// returns true.
        /// </summary>
        public static bool HandlePlayerPickItem(IPlayer picker, ItemInstance itemInstance)
        {
            var item = itemInstance.Item;
            InventoryService.ReceiveInventoryItemAsMuchAsPossible(item, out var remain);
            if (remain.Equals(item))
            {
                return false;
            }
            else if (remain.Equals(ItemInfo.Null))
            {
                itemInstance.OnPicked();
                return true;
            }
            else
            {
                itemInstance.SetItem(remain);
                return true;
            }
        }
    }

    /// <summary>
    /// Accepts item instances. On interact it counts the item instances around the player, then
    /// hands a single one to PickInteract or opens a window listing them.
    /// </summary>
    public class PickItemAroundInteract : InteractOptionProvider
    {
        [SerializeField] private PickInteract pickInteract;

        private IItemInstance _pickTargetCache;

        private InteractTipGenerator _tipGenerator;
        public override string Description => _tipGenerator.Result;
        public override bool SneakCanInteract => true;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is IItemInstance item)
                return InteractService.GetMainPlayerInteractButton(item.InteractId);
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IItemInstance item)
            {
                if (!item.CanBePick)
                    return false;

                if (item.Picked)
                    return false;

                _pickTargetCache = item;
                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_pickTargetCache.InteractId);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Repeats the same buff and capacity gates as PickInteract.OnInteract before counting
        /// nearby items.
        /// </summary>
        public override async void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is not IItemInstance item) return;

            var mainPlayer = CharacterService.GetMainPlayer();
            if (mainPlayer is IMainPlayerAnling && item.AffectedBySymptom)
            {
                var buff = mainPlayer.GetBuff("CantPick");
                if (buff != null)
                {
                    string source = buff.BuffSource;
                    var level = AnlingService.GetBuffSourceLevel(buff);
                    UIService.ShowBanBehaviorInform(source, level);
                    return;
                }
            }

            if (!item.Item.Equals(ItemInfo.Null) && InventoryService.GetTeamCanReceiveItemCount(item.Item.itemId) == 0)
            {
                DialogueService.ShowBagFullBubble(mainPlayer.GetMemberType());
                return;
            }

            // The count and the window are both centred on the main player's current position.
            Vector3 center = CharacterService.GetMainPlayer().Position;
            var cache = new PickItemAround();
            cache.Init(center);
            // With exactly one item, the shared PickInteract runs the full pick flow with this
            // target, bypassing its own CheckInteract. Zero or several items open the window
            // instead.
            if (cache.ItemInstanceCount == 1)
            {
                pickInteract.OnInteract(interactTarget, tokenSource);
            }
            else
            {
                // Yielding lets this call return to its caller before the window is opened.
                await Task.Yield();
                UIService.OpenPickItemsAroundWindow(center);
            }
        }
    }
}
