/*
 * Generic option base that accepts only targets of type T and forwards checks and interactions to
 * typed virtual methods, which by default refuse and do nothing. The button and the description
 * both come from the serialized interactId through InteractService.
 */
using System.Linq;
using System.Threading;
using UnityEngine;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class InstanceInteractOptionBase<T> : InteractOptionProvider
    {
        [SerializeField]
        private string interactId;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton(interactId);

        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm(interactId));
        
        /// <summary>
        /// Rebuilt from the whole interact database on every read.
        /// </summary>
        private string[] InteractIds => SingletonData.InteractDatabase.GetAllData().Select((x) => x.Interactid).ToArray();

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // Targets of other types are refused before the typed overload is reached.
            if (interactTarget is T typedInteractTarget)
            {
                return CheckInteract(typedInteractTarget);
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is T typedInteractTarget)
            {
                OnInstantInteract(typedInteractTarget);
            }
        }

        protected virtual bool CheckInteract(T typedInteractTarget)
        {
            return false;
        }

        protected virtual void OnInstantInteract(T typedInteractTarget)
        {
        }
    }
}
