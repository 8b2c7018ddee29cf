/*
 * Makes a save point an interaction target that is always available. Its title is a translated
 * term, and it is anchored at its anchor, or at its own transform when none is set.
 */
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// A place the player saves the game at, standing at its anchor.
    /// </summary>
    public class SavePointBehaviour : MonoBehaviour, IInteractTarget
    {
        [SerializeField] private Transform anchor;
        [SerializeField] private string titleTerm = "InteractData_Save";

        public Transform Anchor => anchor != null ? anchor : transform;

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

        public bool TryCast<T>(out T target) where T : class
        {
            // Hands back this object only when it is of type T; otherwise target is null and the
            // call returns false.
            target = this as T;
            return target != null;
        }
    }
}
