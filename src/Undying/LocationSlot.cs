/*
 * Represents one map slot at a serialized grid position, keeps a list of neighbouring slots, and
 * switches its base highlight by toggling the selectable's interactable flag and firing an
 * animator trigger.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Undying
{
    public class LocationSlot : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Animator animator;
        [SerializeField] private Selectable selectable;
        [SerializeField] private Vector2Int pos;

        public Vector2Int Pos => pos;

        /// <summary>
        /// Trigger names are hashed once per class so each highlight change passes an int id rather
        /// than a string.
        /// </summary>
        private static readonly int BaseHighlighted = Animator.StringToHash("BaseHighlighted");
        private static readonly int BaseNormal = Animator.StringToHash("BaseNormal");


        /// <summary>
        /// Adjacent slots; filled by callers or in the inspector.
        /// </summary>
        public List<LocationSlot> neighbour = new List<LocationSlot>();


        /// <summary>
        /// Passing true makes the slot clickable and fires BaseHighlighted; false blocks
        /// interaction and fires BaseNormal.
        /// </summary>
        public void BaseHighLight(bool active)
        {
            selectable.interactable = active;
            if (active)
            {
                animator.SetTrigger(BaseHighlighted);
            }
            else
            {
                animator.SetTrigger(BaseNormal);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

    }
}
