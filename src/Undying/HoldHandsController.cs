using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The hand of a character that holds the other's hand: while active, the hand target follows
    /// the position it is given, smoothly.
    /// </summary>
    public class HoldHandsController : MonoBehaviour
    {
        [SerializeField]
        private Transform handTarget;

        [SerializeField]
        private float followSpeed = 10f;

        public bool HoldHandsActive { get; set; }

        public void SetTargetPosition(Vector3 targetPos, float deltaTime)
        {
            if (handTarget == null)
            {
                return;
            }
            handTarget.position = Vector3.Lerp(handTarget.position, targetPos, Mathf.Clamp01(followSpeed * deltaTime));
        }
    }
}
