/*
 * Rotates the preview character about its own vertical axis from two inputs: pointer drags
 * reported by the event system, and a rotate input action polled each frame while it is performed.
 * Both scale horizontal input by a speed and unscaled delta time, so rotation still works when
 * time scale is zero, and both go through one rotate helper.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Undying
{
    public class CostumePreviewDragger : MonoBehaviour, IDragHandler
    {
        public void OnDrag(PointerEventData eventData)
        {
            // The drag delta is negated before scaling; for example, delta.x 5 at speed 200 and
            // 0.016 s unscaled delta gives a -16 degree turn.
            float angle = -eventData.delta.x * _dragSpeed * Time.unscaledDeltaTime;
            rotate(angle);
        }

        private void Update()
        {
            if (_rotateAction.action.phase == InputActionPhase.Performed)
            {
                var angle = -_rotateAction.action.ReadValue<Vector2>().x * _joystickRotateSpeed * Time.unscaledDeltaTime;
                rotate(angle);
            }
        }

        private void rotate(float angle) => _costumePreview.PreviewCharacter.transform.Rotate(new Vector3(0, angle, 0), Space.Self);

        #region private veribales

        [SerializeField] private Undying.Costumes.CostumePreviewManager _costumePreview;
        [SerializeField] private InputActionReference _rotateAction;
        [SerializeField] private float _dragSpeed = 200;
        [SerializeField] private float _joystickRotateSpeed = 300;

        #endregion
    }
}
