/*
 * Offers a single interaction option on an InteractionPointBase and forwards it to a UnityEvent.
 * Awake builds the option and registers this object as the point's option provider. Choosing the
 * option marks the object as interacting and invokes the event with a completion callback. The
 * listener reports back through that callback, which clears the flag and can hide the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Undying.Interaction;
using Yarn.Unity;

namespace Undying
{
    [Serializable]
    public class UnityInteractActionEvent : UnityEvent<InteractAction>
    {
    }
    
    public class UnityEventInteractableObject : MonoBehaviour , ILegacyInteractionOptionsProvider
    {
        [SerializeField] private InteractionPointBase interactionPoint;
        [SerializeField] private string interactOptionDescTerm = "Cody来这儿";
        [SerializeField] private UnityInteractActionEvent OnInteractEvent;
        [SerializeField] private string interactId;
        
        private List<Undying.Interaction.InteractSystem.LegacyInteractOption> interactOptions = new();

        private bool interacting;

        private void Awake()
        {
            if (interactionPoint != null)
            {
                interactOptions.Add(new Undying.Interaction.InteractSystem.LegacyInteractOption(
                interactId, 
                Language.GetTheTranslation(interactOptionDescTerm), 
                OnInteractEventButton));

                interactionPoint.SetInteractOptionProvider(this);
            }
        }
        
        /// <summary>
        /// Returns null while an interaction is in progress, so the option cannot be chosen again
        /// until the listener calls back.
        /// </summary>
        IEnumerable<InteractOptionInstance> ILegacyInteractionOptionsProvider.GetInteractOptions()
        {
            if(interacting)
                return null;
            return interactOptions.Select(x => new InteractOptionInstance
            {
                ButtonString = x.ButtonString,
                IsHold = x.IsHold,
                State = InteractOptionState.Available,
                Description = x.Description,
                Action = x.OnInteract
            });
        }

        public string GetInteractOptionTitle() => string.Empty;


        private void OnInteractEventButton()
        {
            interacting = true;
            // The listener must invoke the InteractAction callback to finish; until it does, the
            // option stays hidden.
            OnInteractEvent.Invoke(new InteractAction(OnInteractFinish));
        }

        private void OnInteractFinish(int interactPointControl)
        {
            interacting = false;

            // Code 1 deactivates the object. Code 0 and any other value leave it active; the
            // interacting flag is cleared in every case.
            switch (interactPointControl)
            {
                case 0:
                    return;
                case 1:
                    gameObject.SetActive(false);
                    break;
            }
        }
    }
}
