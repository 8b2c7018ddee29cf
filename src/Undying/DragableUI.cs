/*
 * Lets a UI element be dragged with the left mouse button and snapped back afterwards. On begin it
 * records the tracked object's parent, sibling index and positions, and moves it under the root
 * canvas. It then publishes itself in the shared draggingObject variable and stops its image from
 * catching raycasts. Dragging moves the tracked object to the pointer. OnEndDrag or ForceDragEnd
 * clears the variable, notifies listeners, waits about 0.1 s and restores the recorded state.
 * SetDraggable turns all of this off, and SetParent registers an ISlotParent that hears the start
 * and end of a drag.
 */
using System;
using System.Threading.Tasks;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Undying
{
    public class DragableUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {

        /// <summary>
        /// Holds this GameObject during a drag and null otherwise, and is shared with other
        /// components through the variable asset.
        /// </summary>
        [SerializeField] private GameObjectVariable draggingObject;
        /// <summary>
        /// The object that is actually moved and restored, which may differ from this GameObject.
        /// </summary>
        [SerializeField] private GameObject trackingObject;


        private RectTransform canvas;
        /// <summary>
        /// Snapshot taken in OnBeginDrag and used to put trackingObject back after the drag.
        /// </summary>
        private Vector3 originPos;
        private Vector3 originLocalPos;
        private int originSiblingIndex;
        private Transform originParent;
        private ISlotParent _parent;
        private bool draggable = true;

        public event Action<GameObject> OnDragBegin;
        public event Action<GameObject> OnDragEnd;


        private void Start()
        {
            // Requires a Canvas on this object or an ancestor. FindInParents returns null
            // otherwise, and GetComponent on it would throw.
            canvas = FindInParents<Canvas>(gameObject).GetComponent<RectTransform>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!draggable)
            {
                return;
            }

            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // Recorded before reparenting, so the values describe the original parent.
            originPos = trackingObject.transform.position;
            originLocalPos = trackingObject.transform.localPosition;
            originParent = trackingObject.transform.parent;
            originSiblingIndex = trackingObject.transform.GetSiblingIndex();

            // Under the canvas the object becomes its last child, so it draws above the other UI.
            trackingObject.transform.SetParent(canvas);

            draggingObject.Value = gameObject;

            var image = GetComponent<Image>();
            if (image != null)
            {
                // With raycastTarget off, the pointer reaches whatever lies under the dragged
                // image, so a DropableUI beneath it can receive OnDrop.
                image.raycastTarget = false;
            }

            OnDragBegin?.Invoke(gameObject);
            _parent?.OnSlotDragBegin(gameObject);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // After ForceDragEnd has cleared the variable, the rest of the pointer drag is
            // ignored.
            if (draggingObject.Value == null)
            {
                return;
            }

            if (!draggable)
            {
                return;
            }

            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            var result = Vector3.zero;
            // A null camera fits a screen-space overlay canvas. The position comes from
            // Input.mousePosition rather than eventData.position.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(
                canvas, Input.mousePosition, null, out result);
            trackingObject.transform.position = result;
        }

        public async void OnEndDrag(PointerEventData eventData)
        {
            if (!draggable)
            {
                return;
            }

            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            draggingObject.Value = null;

            OnDragEnd?.Invoke(gameObject);
            _parent?.OnSlotDragEnd(gameObject);

            // Waits 0.1 s of unscaled time, so it advances even when Time.timeScale is 0, e.g.
            // about six yields at 60 fps. Drop and end-drag handlers thus run before the object
            // snaps back.
            var timer = 0f;
            while (timer < 0.1f)
            {
                timer += Time.unscaledDeltaTime;
                await Task.Yield();
            }

            // The parent is restored first, so the sibling index applies to the original parent.
            // localPosition is set last and relative to that parent, so it decides the final
            // place.
            trackingObject.transform.SetParent(originParent);
            trackingObject.transform.SetSiblingIndex(originSiblingIndex);
            trackingObject.transform.position = originPos;
            trackingObject.transform.localPosition = originLocalPos;

            var image = GetComponent<Image>();
            if (image != null)
            {
                image.raycastTarget = true;
            }
        }

        public void SetParent(ISlotParent slotParent)
        {
            _parent = slotParent;
        }

        /// <summary>
        /// Ends a drag from code. Unlike OnEndDrag it ignores the mouse button and does not call
        /// the slot parent's OnSlotDragEnd.
        /// </summary>
        public async void ForceDragEnd()
        {
            if (!draggable)
            {
                return;
            }

            draggingObject.Value = null;

            OnDragEnd?.Invoke(gameObject);

            var timer = 0f;
            while (timer < 0.1f)
            {
                timer += Time.unscaledDeltaTime;
                await Task.Yield();
            }

            trackingObject.transform.SetParent(originParent);
            trackingObject.transform.SetSiblingIndex(originSiblingIndex);
            trackingObject.transform.position = originPos;
            trackingObject.transform.localPosition = originLocalPos;

            var image = GetComponent<Image>();
            if (image != null)
            {
                image.raycastTarget = true;
            }
        }

        public void SetDraggable(bool value)
        {
            draggable = value;
        }

        
        /// <summary>
        /// Returns the first T found on go or on its nearest ancestor that has one. Returns null
        /// when go is null or no object in the chain has one.
        /// </summary>
        public static T FindInParents<T>(GameObject go) where T : Component
        {
            if (go == null)
            {
                return null;
            }

            if (go.TryGetComponent<T>(out var res))
            {
                return res;
            }

            var parent = go.transform.parent;

            // A failed TryGetComponent leaves res null, so the walk continues up to the root.
            while (parent != null && res is null)
            {
                if (parent.TryGetComponent<T>(out res))
                {
                    break;
                }

                parent = parent.parent;
            }

            return res;
        }
    }
}
