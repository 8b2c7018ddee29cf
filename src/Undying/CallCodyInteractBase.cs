/*
 * Shared base for options that call on Cody. OnInteract hands off to the OnCodyInteract hook that
 * subclasses override. ConvertToInteractOptionInstance marks the option enabled only while
 * CharacterService.GetCody() returns a character, and disabled otherwise.
 */
using System.Threading;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public abstract class CallCodyInteractBase : InteractOptionProvider
    {
        private bool _intaractable = true;

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (!CheckInteractable())
            {
                Debug.Log($"弹出气泡提示");
            }

            OnCodyInteract(interactTarget, tokenSource);
        }

        public override InteractOptionInstance ConvertToInteractOptionInstance(IInteractTarget interactTarget)
        {
            // Keeps everything the base builds and overrides only State.
            var result = base.ConvertToInteractOptionInstance(interactTarget);
            result.State = CheckInteractable() ? InteractOptionState.Enable : InteractOptionState.Disable;
            return result;
        }

        /// <summary>
        /// Empty by default; subclasses place their call to Cody here.
        /// </summary>
        protected virtual void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
        }

        private bool CheckInteractable()
        {
            if (CharacterService.GetCody() == null)
            {
                return false;
            }

            return true;
        }
    }

}
