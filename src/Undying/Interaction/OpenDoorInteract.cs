/*
 * Opens unopened doors through an animated command on the main player. OnInteract pushes a command
 * whose lazy task plays an animation anchored at the door. The door itself opens only when
 * OnOpenSignal is called, and it uses the door stored when that command was accepted.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter;
using UnityEngine;

namespace Undying.Interaction
{
    public class OpenDoorInteract : InteractOptionProvider
    {
        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_Open_Door"));
        
        [SerializeField] AnimationPlayer animationPlayer;
        /// <summary>
        /// Set only when a command is accepted, and read by OnOpenSignal.
        /// </summary>
        private OpenableDoorBehaviour _door = null;

        #region IInteract

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Common_Open_Door");
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is OpenableDoorBehaviour target)
            {
                if (target.Opened)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource _)
        {
            if (interactTarget is OpenableDoorBehaviour door)
            {
                var mainPlayer = Service.CharacterService.GetMainPlayer();
                // A new token source is created here, and the one passed in is ignored.
                var tokenSource = new CancellationTokenSource();

                var generalCommand = new GeneralCommand(mainPlayer, door.gameObject)
                {
                    CommandType = "OpenDoorCommand",
                    LazyTask = UniTask.Lazy(() => OpenDoorAsync(tokenSource.Token, mainPlayer, door)),
                    CancelTokenSource = tokenSource
                };

                if (mainPlayer.CheckCanPushCommand(generalCommand))
                {
                    // Stored before pushing, so a signal during the animation opens this door.
                    _door = door;
                    mainPlayer.PushCommand(generalCommand);
                }
            }
        }

        #endregion

        private async UniTask OpenDoorAsync(CancellationToken token, IMainPlayer mainPlayer, OpenableDoorBehaviour door)
        {
            animationPlayer.SetAnchor(door.Anchor);
            // Awaiting Play ties the command's task to the animation's task.
            await animationPlayer.Play(token, mainPlayer);
        }

        #region Signal

        public void OnOpenSignal()
        {
            // The door's state changes here, at the moment the signal is called, and not in
            // OpenDoorAsync.
            _door.Open();
        }

        #endregion
    }
}
