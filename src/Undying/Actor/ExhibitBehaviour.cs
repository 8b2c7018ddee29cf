/*
 * Makes a scene object into an interaction target that is always available and gives inspector-set
 * dialogue text through IExhibit. Its title is a fixed translated term, its tip sits at the
 * object's position, and TryCast never yields a target.
 */
using Undying.Interaction;
using UnityEngine;

using Undying;

namespace Undying.Actor
{
    public class ExhibitBehaviour : MonoBehaviour, IInteractTarget, IExhibit
    {
        [SerializeField] private string dialogue;

        public bool Available => true;
        public float InteractDistance => 10;
        public int Priority => 0;

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation("Interact_HalloweenAchievementTitle");
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        /// <summary>
        /// Returns the serialized dialogue field unchanged.
        /// </summary>
        public string DialogueData => dialogue;
    }
}
