/*
 * Moves a spinning marker onto the main character's lock-on target and shows the vfx object only
 * while a target is locked. Each frame it reads the target from the owner's
 * IPlayerControlledMainCharacter and toggles vfx only when the lock state changes.
 */
using Undying;
using UnityEngine;

namespace Undying
{
    public class AimingTriangle : MonoBehaviour
    {
        [SerializeField] private GameObject owner;
        [SerializeField] private GameObject vfx;
        [SerializeField] private float rotateSpeed = 100;


        private IPlayerControlledMainCharacter _playerControlledMainCharacter;
        private float _rotateAngle;


        void Start()
        {
            _playerControlledMainCharacter = owner.GetComponent<IPlayerControlledMainCharacter>();
        }

        // Update is called once per frame
        void Update()
        {
            // Stays idle when the owner has no such component, since Start then leaves the field
            // null.
            if (_playerControlledMainCharacter == null)
            {
                return;
            }

            bool isLocking = _playerControlledMainCharacter.LockOnTarget != null;

            if (isLocking && !vfx.activeSelf)
            {
                vfx.SetActive(true);
            }
            else if (!isLocking && vfx.activeSelf)
            {
                vfx.SetActive(false);
            }

            if (isLocking)
            {
                transform.position = _playerControlledMainCharacter.LockOnTarget.GetAimTrianglePosition;
                // The angle grows by rotateSpeed degrees per second: at 100, a 0.5 s frame adds 50
                // degrees. It keeps its value while no target is locked.
                _rotateAngle += rotateSpeed * Time.deltaTime;
                transform.rotation = Quaternion.Euler(0, _rotateAngle, 0);
            }
        }
    }
}
