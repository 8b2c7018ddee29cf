using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Turns the upper body of a character holding a gun toward the point it aims at, while gun
    /// aiming is on.
    /// </summary>
    public class GunAimLookController : MonoBehaviour
    {
        [SerializeField]
        private Transform aimBone;

        [SerializeField]
        private float turnSpeed = 10f;

        private bool _enable;
        private Vector3 _aimPos;

        public void SetEnable(bool enable, Vector3 aimPos)
        {
            _enable = enable;
            _aimPos = aimPos;
        }

        private void LateUpdate()
        {
            if (!_enable || aimBone == null)
            {
                return;
            }
            Vector3 direction = _aimPos - aimBone.position;
            if (direction.sqrMagnitude < 0.0001f)
            {
                return;
            }
            aimBone.rotation = Quaternion.Slerp(aimBone.rotation, Quaternion.LookRotation(direction),
                Mathf.Clamp01(turnSpeed * Time.deltaTime));
        }
    }
}
