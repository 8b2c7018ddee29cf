/*
 * Offers the main player a comfort action toward a partner that is mad. OnInteract wraps
 * AppeaseAsync in a lazy task inside an interruptable command, and it pushes the command onto the
 * main player only if the player accepts it. AppeaseAsync plays the appease animation and turns
 * the player toward the partner. On each loop pass it copies the animation's progress into
 * Progress and into an optional progress bar. At the end it either stops the animation on
 * cancellation or calms the partner down. Progress holds -1 whenever no appeasement is running.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

using System.Threading;
using System.Threading.Tasks;
using Sirenix.OdinInspector;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class AppeaseInteract : InteractOptionProvider, IProgressSource
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Comfort_Partner");

        [SerializeField] private AnimationPlayer appeaseAnimationPlayer;

        /// <summary>
        /// Set to 0 when a run starts and then to the animation player's progress on each loop
        /// pass, and back to -1 once the run ends.
        /// </summary>
        public float Progress { get; private set; }

        private InteractTipGenerator _tipGenerator;

        [ShowInInspector]
        public override string Description => _tipGenerator.Result;

        private void Start()
        {
            Progress = -1;
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IPartnerAnling anling && anling.IsMad)
            {
                // The cast uses as, so mainPlayer is null if the character returned by GetCody is
                // not an IMainPlayer.
                var mainPlayer = CharacterService.GetCody() as IMainPlayer;
                // A fresh token source is made for each interaction. The same source is given to
                // the command as CancelTokenSource, and its token is the one AppeaseAsync polls.
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                // UniTask.Lazy defers AppeaseAsync until the lazy task is first awaited, so
                // nothing plays unless the pushed command runs it.
                var lazyTask = UniTask.Lazy(() => { return AppeaseAsync(mainPlayer, anling, cancellationTokenSource.Token); });
                var command = new InterruptableGeneralCommand(mainPlayer)
                {
                    CommandType = "AppeaseCommand", LazyTask = lazyTask,
                    CancelTokenSource = cancellationTokenSource
                };

                if (mainPlayer.CheckCanPushCommand(command))
                {
                    mainPlayer.PushCommand(command);
                }
            }

            return;
        }

        private async UniTask AppeaseAsync(IMainPlayer mainPlayer, IPartnerAnling anling, CancellationToken token)
        {
            Debug.Log($"开始安抚");

            //安抚动作
            appeaseAnimationPlayer.Play(token, mainPlayer);

            CodyMainCharacterController controller = mainPlayer as CodyMainCharacterController;
            if (controller != null)
            {
                controller.ShowAppeaseProgressBar();                
            }

            Progress = 0;
            // Yields once per pass while the animation plays. A cancellation request breaks out
            // early but leaves the animation running until the cancel branch below stops it.
            while (appeaseAnimationPlayer.Playing)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                Progress = appeaseAnimationPlayer.GetProgress();

                // Re-aims the player on every pass, so they keep facing the partner even if it
                // moves.
                mainPlayer.RotateTo(anling.Position);

                if (controller != null)
                {
                    controller.UpdateAppeaseProgressBar(Progress);    
                }

                await Task.Yield();
            }

            // Reset to the idle value before the bar is updated one last time and hidden.
            Progress = -1;

            if (controller != null)
            {
                controller.UpdateAppeaseProgressBar(Progress);
                controller.HideAppeaseProgressBar();
            }

            // Checked again after the loop, because the loop also ends when the animation finishes
            // by itself. Only an uncancelled run calls CalmDown.
            if (token.IsCancellationRequested)
            {
                appeaseAnimationPlayer.Stop();
                Debug.Log($"安抚中断");
            }
            else
            {
                //安抚结束，重置正常状态
                anling.CalmDown();
                Debug.Log($"安抚结束");
            }
        }
    }
}
