/*
 * Offers a hold interaction that undoes a finished fix on a fixable object. CheckInteract rejects
 * a target while the timeline is playing or when the object is unfixed or not removable, and it
 * caches the accepted object for InteractId and the tip. OnInteract queues a RemoveFixCommand
 * whose lazy task, RemoveFixAsync, plays the timeline anchored at the object at the player's
 * action speed and mirrors progress into the object's progress reader. When the timeline reaches
 * its endpoint, it calls OnRemoveFix and hands the output materials to the player, dropping any
 * that do not fit.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
    public class RemoveFixInteract : InteractOptionProvider
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        /// <summary>
        /// Set only by a successful CheckInteract and read by InteractId; it stays null until a
        /// target has been accepted.
        /// </summary>
        private IFixableObjectBehaviour _fixableObjectCache;
        private InteractTipGenerator _tipGenerator;

        public override bool IsHold => true;

        public override string Description => _tipGenerator.Result;

        public string InteractId => _fixableObjectCache.RemoveFixInteractId;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }
        
        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is IFixableObjectBehaviour behaviour)
            {
                return InteractService.GetMainPlayerInteractButton(behaviour.RemoveFixInteractId);
            }

            // Fallback button name for targets that are not fixable.
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IFixableObjectBehaviour fixableObject)
            {
                // A playing director means a removal is already running on this shared timeline,
                // so a second one is refused.
                if (animationPlayer.Director != null && animationPlayer.Director.state == PlayState.Playing)
                {
                    return false;
                }
                
                if (!fixableObject.HasFixed)
                    return false;
                
                if (!fixableObject.CanRemoveFix)
                    return false;

                _fixableObjectCache = fixableObject;
                
                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.IsHold = IsHold;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_fixableObjectCache.RemoveFixInteractId);

                return true;
            }
            
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IFixableObjectBehaviour fixableObject)
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                // The command holds the caller's token source, so cancelling the command sets the
                // same token that RemoveFixAsync polls.
                RemoveFixCommand cmd = new RemoveFixCommand(mainPlayer, fixableObject.GameObject, fixableObject)
                {
                    CommandType = "InteractData_Demolish_Window",
                    LazyTask = UniTask.Lazy(() => RemoveFixAsync(mainPlayer, fixableObject, tokenSource)),
                    CancelTokenSource = tokenSource
                };

                if (mainPlayer.CheckCanPushCommand(cmd))
                {
                    mainPlayer.PushCommand(cmd);
                }
            }
        }
        
        private async UniTask RemoveFixAsync(IMainPlayer mainPlayer, IFixableObjectBehaviour fixableObject, CancellationTokenSource tokenSource)
        {
            animationPlayer.SetAnchor(fixableObject.Anchor);
            // The timeline is rewound to 0 each time, because progress is computed from
            // Director.time.
            animationPlayer.Director.time = 0;
            animationPlayer.Play(tokenSource.Token, mainPlayer);

            const float animationEndpoint = 0.9f;

            // Despite its name, this value is a playback speed multiplier: for example an action
            // speed rate of 1.2 and a build scale of 1.5 give 1.8 for Cody.
            float duration = 1;
            
            duration = mainPlayer.GetActionSpeedRate();
            if (mainPlayer is ICody)
            {
                duration *= CodyService.BuildSpeedScale;
            }
            
            animationPlayer.SetSpeed(duration);
            IProgressReader reader = fixableObject as IProgressReader;

            float progress = 0;
            // The loop ends once director time reaches 90% of the duration: with a 2 s timeline,
            // progress hits 1 at 1.8 s.
            while (progress < 1)
            {
                // On cancel the reader gets -3 and the timeline jumps to its 90% point to play the
                // tail, and no fix is removed and no items are given.
                if (tokenSource.IsCancellationRequested)
                {
                    if(reader is not null)
                        reader._Progress = -3;
                    animationPlayer.Director.time = animationPlayer.Director.duration * animationEndpoint;
                    await animationPlayer.UntilFinish();
                    return;
                }
                
                progress = GetAnimationProgress();
                if (reader is not null)
                    reader._Progress = progress;

                await Task.Yield();
            }
            
            // After a full run the reader gets -1 before the object is updated.
            if(reader is not null)
                reader._Progress = -1;
            
            fixableObject.OnRemoveFix();

            ItemMaterial[] materials = fixableObject.RemoveFixOutput;
            // With no output list the fix is still removed, but nothing is handed out.
            if (materials == null)
            {
                return;
            }

            // Each material becomes an item info; any that the player cannot receive is dropped at
            // a random spot around the player.
            foreach (var itemInfo in materials.Select(x => ItemService.CreateItemInfo(x.ItemId, x.Count)))
            {
                if (!mainPlayer.TryReceiveItem(itemInfo, out var items))
                    ItemService.DropItemAtCircleRandom(itemInfo, mainPlayer.Position, 1, true);
            }
        }

        /// <summary>
        /// Progress is normalised against 90% of the duration, so it reaches 1 before the timeline
        /// ends: time 0.9 of a 2.0 duration gives 0.9 / 1.8 = 0.5.
        /// </summary>
        private float GetAnimationProgress()
        {
            float animationEndpoint = 0.9f;
            return (float)(animationPlayer.Director.time / (animationPlayer.Director.duration * animationEndpoint));
        }
    }
}
