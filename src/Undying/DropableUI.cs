/*
 * Raises dropEvent with this GameObject when something is dropped on it, unless SetDropable(false)
 * has turned drops off. Unity calls OnDrop before the dragged object's OnEndDrag.
 */
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Undying
{
    public class DropableUI : MonoBehaviour, IDropHandler
    {
        [SerializeField] private GameObjectEvent dropEvent;
        private bool dropable = true;

        public void OnDrop(PointerEventData eventData)
        {
            if (!dropable)
            {
                return;
            }
            dropEvent?.Raise(gameObject);
        }

        public void SetDropable(bool value)
        {
            dropable = value;
        }
    }
}
