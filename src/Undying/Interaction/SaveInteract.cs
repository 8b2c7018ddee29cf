/*
 * Offers a save action at save points and runs it as a main-player command that plays a save
 * animation, then opens the save dialog. OnInteract wraps SaveAsync in an interruptable command
 * with its own cancellation source and pushes it only if the player accepts it. SaveAsync turns
 * off the player's menu actions and waits while the animation plays. The wait ends when the
 * animation stops or when OpenDialog clears the shared playAnim flag. SaveAsync then shows the
 * dialog unless the command was cancelled, and turns the actions back on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Sirenix.OdinInspector;
using Undying.Service;
using UnityEngine;
using static Cysharp.Threading.Tasks.UniTask;

namespace Undying.Interaction
{
    public class SaveInteract : InteractOptionProvider
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Save");
        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_Save"));

        /// <summary>
        /// Timeline that SaveAsync anchors to the save point and plays on the main player.
        /// </summary>
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        /// <summary>
        /// Set true as SaveAsync starts waiting; OpenDialog sets it false, which ends the wait even
        /// if the animation is still playing.
        /// </summary>
        private bool playAnim;
        
        /// <summary>
        /// The option is offered for any save point, except in Practice mode; every other target
        /// type is rejected.
        /// </summary>
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is Actor.SavePointBehaviour action)
            {
                if (GameStateService.CurrentGameMode == GameModeType.Practice)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The passed token source is ignored; the save is cancelled through the command's own
        /// source instead.
        /// </summary>
        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource _)
        {
            if (interactTarget is Actor.SavePointBehaviour savePoint)
            {
                var mainPlayer = CharacterService.GetMainPlayer();

                // This source is both captured by the lazy task and stored on the command, so
                // cancelling the command is seen by SaveAsync's token.
                var tokenSource = new CancellationTokenSource();
                // Lazy defers SaveAsync, so nothing runs until the command system awaits the task,
                // not when the command is built here.
                var command = new InterruptableGeneralCommand(mainPlayer, savePoint.gameObject)
                {
                    CommandType = "SaveCommand",
                    LazyTask = Lazy(() => SaveAsync(tokenSource.Token, mainPlayer, savePoint)),
                    CancelTokenSource = tokenSource
                };
                
                // If the player refuses the command, the unstarted lazy task is dropped and no
                // save happens.
                if (mainPlayer.CheckCanPushCommand(command))
                {
                    mainPlayer.PushCommand(command);
                }
            }
        }

        /// <summary>
        /// Steps run in order: stop the partner's current plan, start the animation, disable
        /// inputs, wait, maybe show the dialog, re-enable inputs.
        /// </summary>
        private async UniTask SaveAsync(CancellationToken token, IMainPlayer mainPlayer, Actor.SavePointBehaviour savePoint)
        {
            var partner = CharacterService.GetPartnerPlayer();
            partner?.ForceRePlan();
            partner?.CancelCurrentCommand();
            
            animationPlayer.SetAnchor(savePoint.Anchor);
            animationPlayer.Play(token, mainPlayer);

            // These menu actions stay disabled until the wait below ends.
            InputService.PlayerInput.MainPlayer.Bag.Disable();
            InputService.PlayerInput.MainPlayer.Map.Disable();
            InputService.PlayerInput.MainPlayer.CheckSkill.Disable();
            InputService.PlayerInput.MainPlayer.CheckNote.Disable();
            InputService.PlayerInput.MainPlayer.Pause.Disable();
            InputService.PlayerInput.MainPlayer.Rescue.Disable();
            InputService.PlayerInput.MainPlayer.CallPartnerHelp.Disable();
            InputService.PlayerInput.MainPlayer.CheckMission.Disable();
            InputService.PlayerInput.MainPlayer.CheckMiniMap.Disable();
            playAnim = true;
            // The loop does not read the token itself; it checks both conditions again after each
            // yield.
            while (playAnim && this.animationPlayer.Playing)
            {
                await Task.Yield();
            }

            // The dialog is shown only when the save was not cancelled; the inputs are re-enabled
            // either way.
            if (!token.IsCancellationRequested)
            {
                GameUI.Instance.Dialog.Show("Dialog_Save").SendData();
            }

            InputService.PlayerInput.MainPlayer.Bag.Enable();
            InputService.PlayerInput.MainPlayer.Map.Enable();
            InputService.PlayerInput.MainPlayer.CheckSkill.Enable();
            InputService.PlayerInput.MainPlayer.CheckNote.Enable();
            InputService.PlayerInput.MainPlayer.Pause.Enable();
            InputService.PlayerInput.MainPlayer.Rescue.Enable();
            InputService.PlayerInput.MainPlayer.CallPartnerHelp.Enable();
            InputService.PlayerInput.MainPlayer.CheckMission.Enable();
            InputService.PlayerInput.MainPlayer.CheckMiniMap.Enable();
        }

        public void OpenDialog()
        {
            this.playAnim = false;
        }
    }
}
