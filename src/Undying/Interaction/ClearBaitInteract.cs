/*
 * Offers a hold interaction that empties the bait from a fishing cage. OnInteract pushes an
 * interruptable command only when the player accepts it. The command's deferred task plays the
 * animation and copies its progress onto the cage on each yield. When the animation finishes, the
 * task clears the bait and fires the interact entry; a cancel through the shared token source only
 * stops the animation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Actor;
using Undying.Service;

namespace Undying.Interaction
{
    public class ClearBaitInteract : InteractOptionProvider
    {
        [SerializeField] private AnimationPlayer animationPlayer;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Empty_FishNet_Bait");
        public override bool IsHold => true;
        public override string Description => _tipGenerator.Result;

        private InteractTipGenerator _tipGenerator;
        
        private IProgressReader _reader;

        private float _progress;
        /// <summary>
        /// The setter writes through to _reader, which is set only once ClearBaitAsync starts;
        /// before that, values are stored locally.
        /// </summary>
        private float Progress
        {
            get => _progress;
            set
            {
                _progress = value;

                if (_reader != null)
                {
                    _reader._Progress = value;
                }
            }
        }

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is FishingCageBehaviour fishingCage)
            {
                var player = CharacterService.GetMainPlayer();
                // The command gets the same token source that ClearBaitAsync checks on each pass.
                var commandBase = new InterruptableGeneralCommand(player, fishingCage.GameObject)
                {
                    CommandType = "InteractData_Empty_FishNet_Bait",
                    LazyTask = UniTask.Lazy(() => ClearBaitAsync(tokenSource, player, fishingCage)),
                    CancelTokenSource = tokenSource
                };

                if (player.CheckCanPushCommand(commandBase))
                {
                    player.PushCommand(commandBase);
                }
            }
        }

        private async UniTask ClearBaitAsync(CancellationTokenSource tokenSource, IMainPlayer player, FishingCageBehaviour fishingCageBehaviour)
        {
            animationPlayer.Play(default, player);
            _reader = fishingCageBehaviour;
            // Loops while the animation plays, one Task.Yield per pass, and a cancellation ends
            // the loop early.
            while (animationPlayer.Playing)
            {
                if (tokenSource.IsCancellationRequested)
                {
                    break;
                }

                Progress = animationPlayer.GetProgress();
                await Task.Yield();
            }

            // Reset to -1 on both paths; only a finished animation clears the bait and fires the
            // interact entry tagged with the player's member type.
            Progress = -1;
            if (tokenSource.IsCancellationRequested)
            {
                animationPlayer.Stop();
            }
            else
            {
                fishingCageBehaviour.ClearBait();
                EventService.TriggerInteract("InteractData_Empty_FishNet_Bait", player.GetMemberType() + "");
            }
        }
    }
}
