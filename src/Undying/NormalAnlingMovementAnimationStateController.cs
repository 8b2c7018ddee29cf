/*
 * Copies the controller's MovementAnimationState into the animator's motherState integer every
 * frame. The AnlingMainCharacterController is taken from the same GameObject in Start.
 */
using UnityEngine;

namespace Undying
{
    public class NormalAnlingMovementAnimationStateController : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        // 运行时
        private AnlingMainCharacterController _playerController;

        private void Start()
        {
            _playerController = GetComponent<AnlingMainCharacterController>();
        }

        void Update()
        {
            animator.SetInteger("motherState", _playerController.MovementAnimationState);
        }
    }
}
