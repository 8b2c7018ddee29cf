using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Smooths an object moved in fixed steps: it remembers the pose of the last two fixed steps
    /// and, each frame, shows the pose between them that the time since the last step gives.
    /// </summary>
    public class InterpolatedTransform : MonoBehaviour
    {
        private Vector3 _previousPosition;
        private Quaternion _previousRotation;
        private Vector3 _currentPosition;
        private Quaternion _currentRotation;

        private void OnEnable()
        {
            ForgetPreviousTransforms();
        }

        /// <summary>
        /// Starts over from where the object stands now, so a teleport is not smoothed.
        /// </summary>
        public void ForgetPreviousTransforms()
        {
            _previousPosition = _currentPosition = transform.position;
            _previousRotation = _currentRotation = transform.rotation;
        }

        private void FixedUpdate()
        {
            transform.SetPositionAndRotation(_currentPosition, _currentRotation);
            _previousPosition = _currentPosition;
            _previousRotation = _currentRotation;
        }

        private void LateUpdate()
        {
            _currentPosition = transform.position;
            _currentRotation = transform.rotation;
            var t = Time.fixedDeltaTime > 0f ? Mathf.Clamp01((Time.time - Time.fixedTime) / Time.fixedDeltaTime) : 1f;
            transform.SetPositionAndRotation(Vector3.Lerp(_previousPosition, _currentPosition, t),
                Quaternion.Slerp(_previousRotation, _currentRotation, t));
        }
    }
}
