using UnityEngine;

namespace Undying.Authoring
{
    /// <summary>
    /// Flies the camera it sits on: the horizontal and vertical axes move it along its own
    /// right and forward directions.
    /// </summary>
    public class FreeCamera : MonoBehaviour
    {
        [SerializeField] private float moveSpeed = 10f;

        private void Update()
        {
            var move = transform.right * Input.GetAxis("Horizontal") + transform.forward * Input.GetAxis("Vertical");
            transform.position += move * (moveSpeed * Time.unscaledDeltaTime);
        }
    }
}
