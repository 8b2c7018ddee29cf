/*
 * Makes a door an interaction target that is available only until Open runs. Open sets Opened and
 * plays the door's timeline if one is assigned.
 */
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying.Actor
{
    /// <summary>
    /// A closed door the player opens once; the open timeline's signal opens it, which plays its
    /// open animation.
    /// </summary>
    public class OpenableDoorBehaviour : MonoBehaviour, IInteractTarget
    {
        [SerializeField] private Transform anchor;
        [SerializeField] private string titleTerm = "Door";
        [SerializeField] private PlayableDirector openAnimation;

        public bool Opened { get; private set; }

        /// <summary>
        /// Falls back to the door's own transform when no anchor is assigned.
        /// </summary>
        public Transform Anchor => anchor != null ? anchor : transform;

        public bool Available => !Opened;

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
            // Succeeds only when this object is of type T; otherwise target is null.
            target = this as T;
            return target != null;
        }

        public void Open()
        {
            // A repeated Open does nothing, so the timeline does not restart.
            if (Opened)
            {
                return;
            }
            Opened = true;
            if (openAnimation != null)
            {
                openAnimation.Play();
            }
        }
    }
}
