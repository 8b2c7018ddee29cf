/*
 * Opens the storage dialog for any storage box target. CheckInteract accepts every IStorageBox.
 * OnInteract yields once, then opens the dialog with the box and the main player only if the UI
 * reports the bag can be opened.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.Service;
using UnityEngine;

namespace Undying.Interaction
{
    public class OpenStorageBoxInteract : InteractOptionProvider
    {
        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_Storage"));

        #region IInteractOptionProvider

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return InteractService.GetMainPlayerInteractButton("InteractData_Common_Storage");
        }
        
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IStorageBox)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// async void, so control returns to the caller at the first await and the rest runs as a
        /// continuation that the caller cannot await.
        /// </summary>
        public override async void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IStorageBox storageBox)
            {
                // The bag check and the dialog run after this yield, not during the OnInteract
                // call itself.
                await Task.Yield();

                if (UIService.CheckCanOpenBag())
                {
                    var mainPlayer = CharacterService.GetMainPlayer();
                    GameUI.Instance.Dialog.Show("Dialog_Storage")
                        .SendData(new object[] { storageBox, mainPlayer });
                }
            }
        }

        #endregion
    }
}
