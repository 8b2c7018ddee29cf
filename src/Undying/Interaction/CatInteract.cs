/*
 * Offers a "touch cat" interaction. CheckInteract fills the tip for the main player whenever the
 * cat allows interaction. OnInteract pushes an interruptable command whose deferred task walks the
 * player to the cat, turns to it, binds the cat into the timeline and plays it. The cat's touch is
 * then always ended, and a bubble talk starts after a complete hug.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Service;

namespace Undying.Interaction
{
    public class CatInteract : InteractOptionProvider
    {
        /// <summary>
        /// Its timeline needs the cat's Animator on output track 1 and the cat's transform on track
        /// 2, which HugAsync binds before every play.
        /// </summary>
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Touch_Cat");

        public override string Description => _tipGenerator.Result;

        private const string commandType = "HugCommand";
        
        private InteractTipGenerator _tipGenerator;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is CatBehaviour cat)
            {
                // A cat that refuses interaction hides the option; otherwise the tip is filled for
                // the current main player before true is returned.
                if (!cat.CanInteract()) return false;
                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Common_Touch_Cat");
                return true;
            }
            
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is CatBehaviour cat)
            {
                var player = CharacterService.GetMainPlayer();
                // UniTask.Lazy delays HugAsync until the command first awaits the task, so nothing
                // moves when the command is pushed.
                var commandBase = new InterruptableGeneralCommand(player, cat.gameObject)
                {
                    CommandType = commandType,
                    LazyTask = UniTask.Lazy(() => HugAsync(player, cat, tokenSource.Token))
                };
                player.PushCommand(commandBase);
            }
        }

        private async UniTask HugAsync(IMainPlayer mainPlayer, CatBehaviour cat, CancellationToken token)
        {
            cat.OnInteract();
            try
            {
                var catPos = cat.transform.position;
                await mainPlayer.MoveTo(catPos, 3, .5f, token);
                await mainPlayer.RotateToAsync(catPos, token);
                var timelineAsset = animationPlayer.Director.playableAsset as UnityEngine.Timeline.TimelineAsset;
                animationPlayer.Director.SetGenericBinding(timelineAsset.GetOutputTrack(1), cat.GetAnimator);
                animationPlayer.Director.SetGenericBinding(timelineAsset.GetOutputTrack(2), cat.transform);
                // Play gets a default token, so the token cancels only the walk and the turn, not
                // the timeline.
                await animationPlayer.Play(default, mainPlayer);
            }
            finally
            {
                // This runs whether the awaits finish or are cancelled.
                cat.TouchEnd();
            }
            // Reached only when every await completed; a cancel skips the bubble talk once
            // TouchEnd has run.
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Pet, "PlayWithCat_" + mainPlayer.GetMemberType());
        }
    }
}
