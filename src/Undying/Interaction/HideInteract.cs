/*
 * Lets the Cody player hide in a hide point. CheckInteract accepts only when the main player is
 * Cody and not already hidden, can take a command of the hide type, and is facing a hide point.
 * OnInteract builds an interruptable command around HideAsync with its own token source. HideAsync
 * walks to the entry anchor and plays the enter animation. It then marks Cody hidden and stays in
 * the hide point until that token is cancelled.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Actor;
using Undying.GameCharacter;
using Task = System.Threading.Tasks.Task;

namespace Undying.Interaction
{
    public class HideInteract : InteractOptionProvider
    {
        [SerializeField] private AnimationPlayer animationPlayer;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Hide");

        public override string Description => _tipGenerator.Result;
        
        private const string CommandType = "HideCommand";
        private InteractTipGenerator _tipGenerator;
        /// <summary>
        /// Probe command with no owner or target, built once in Start and used only to ask the
        /// player whether a hide command would be accepted.
        /// </summary>
        private CharacterCommandBase _checkCommand;

        #region MonoBehaviour

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
            _checkCommand = new InterruptableGeneralCommand(null, null) { CommandType = CommandType };
        }

        #endregion

        #region IInteract

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            var mainPlayer = Service.CharacterService.GetMainPlayer();

            if (mainPlayer is not ICody cody)
            {
                return false;
            }

            if (cody.CheckInHidePoint())
            {
                return false;
            }

            if (!mainPlayer.CheckCanPushCommand(_checkCommand))
            {
                return false;
            }

            if (interactTarget is IHidePoint)
            {
                // The tip is always for Cody, because the earlier checks already require the main
                // player to be Cody.
                _tipGenerator.MemberType = MemberType.Cody;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Common_Hide");
                return true;
            }

            return false;
        }

        /// <summary>
        /// The supplied token source is ignored; a fresh one is made per hide, and cancelling it is
        /// what ends the waiting loop in HideAsync.
        /// </summary>
        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource _)
        {
            if (interactTarget is IHidePoint hidePoint)
            {
                var mainPlayer = Service.CharacterService.GetMainPlayer();

                if (mainPlayer is ICody cody)
                {
                    var tokenSource = new CancellationTokenSource();
                    var token = tokenSource.Token;

                    var generalCommand = new InterruptableGeneralCommand(mainPlayer, (hidePoint as MonoBehaviour)!.gameObject)
                    {
                        CommandType = CommandType,
                        LazyTask = UniTask.Lazy(() => HideAsync(mainPlayer, cody, hidePoint, token)),
                        CancelTokenSource = tokenSource
                    };

                    if (mainPlayer.CheckCanPushCommand(generalCommand))
                    {
                        mainPlayer.PushCommand(generalCommand);
                    }
                }
            }
        }

        private async UniTask HideAsync(IMainPlayer mainPlayer, ICody cody, IHidePoint hidePoint, CancellationToken token)
        {
            var position = hidePoint.EnterAnchor.position;
            
            await mainPlayer.MoveTo(position, 3f, 0.1f, token);

            // Faces along the anchor's forward direction by rotating toward a point one unit ahead
            // of it.
            mainPlayer.RotateTo(position + hidePoint.EnterAnchor.forward);
            
            // The navmesh agent is turned off before the enter animation plays.
            cody.NavmeshAgentEnable = false;

            animationPlayer.Play(token, mainPlayer);

            try
            {
                // Waits until the animation is past 99%, checked on the TimeUpdate loop, instead
                // of waiting for Play to return.
                await UniTask.WaitUntil(() => animationPlayer.GetProgress() > 0.99f, PlayerLoopTiming.TimeUpdate, cancellationToken: token);
            }
            catch (System.OperationCanceledException)
            {
                animationPlayer.Stop();
                cody.NavmeshAgentEnable = true;
                throw;
            }
            
            cody.SetInHidePoint(true);
            hidePoint.PlayerEnter(mainPlayer as IWorker);
            
            // Holds the command open frame by frame while hidden.
            while (!token.IsCancellationRequested)
            {
                await Task.Yield();
            }
            
            // Leaving stops the animation and tells the hide point the player has exited.
            animationPlayer.Stop();
            hidePoint.PlayerExit();
        }

        #endregion
    }
}
