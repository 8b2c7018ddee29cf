/*
 * Offers a manual cancel option for whatever the main player is currently doing. The option is
 * shown only while the current command is running, implements IInterruptableCommand and reports
 * CanManualInterrupt. Choosing it cancels that command through the IPlayer interface.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;
using Random = UnityEngine.Random;

namespace Undying
{
    public class InterruptInteract : InteractOptionProvider
    {
        public override string Description
        {
            get
            {
                // Falls back to a fixed label when the database has no cancel entry; otherwise the
                // entry's localization key is translated.
                InteractData data = SingletonData.InteractDatabase.GetData("InteractData_Common_Cancel");
                return data == null ? "中断" : LanguageService.GetTranslation(data.Loclizationkey);
            }
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Common_Cancel");
        }

        /// <summary>
        /// Returns false when there is no main player, when there is no current command, when the
        /// command is not running, or when it is not an IInterruptableCommand.
        /// </summary>
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            if (mainPlayer == null)
            {
                return false;
            }

            ICharacterCommand characterCommand = mainPlayer.CurrentCommand;

            // 使用IInterruptableCommand替换具体类型 后续方便扩展
            if (characterCommand is { Running: true })
            {
                if (mainPlayer.CurrentCommand is IInterruptableCommand interruptableCommand)
                {
                    return interruptableCommand.CanManualInterrupt;
                }
            }

            return false;
        }

        /// <summary>
        /// Repeats the running and interface checks but does not read CanManualInterrupt, so any
        /// running interruptable command is cancelled when this is invoked.
        /// </summary>
        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            ICharacterCommand characterCommand = mainPlayer.CurrentCommand;
            // 使用IInterruptableCommand替换具体类型 后续方便扩展
            if (characterCommand is { Running: true })
            {
                if (mainPlayer.CurrentCommand is IInterruptableCommand interruptableCommand)
                {
                    (mainPlayer as IPlayer).CancelCurrentCommand();
                }
            }
        }
    }
}
