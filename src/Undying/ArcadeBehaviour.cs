/*
 * Makes this object an interaction target that is always available, reachable within 10 units at
 * priority 0, with a translated title; its operation tip sits at the object's own position.
 */
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// An arcade machine; playing it opens the arcade dialog.
    /// </summary>
    public class ArcadeBehaviour : MonoBehaviour, IInteractTarget
    {
        [SerializeField] private string titleTerm = "InteractData_PlayArcade";

        public bool Available => true;

        public float InteractDistance => 10f;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Succeeds only when T is a type this component is or implements, such as IInteractTarget;
        /// otherwise target is null and the result is false.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = this as T;
            return target != null;
        }
    }
}
