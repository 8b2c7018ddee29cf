/*
 * Seats the main character on a rail cart. On enter the agent is disabled and the character is
 * snapped to and parented under the cart anchor for its member type. On exit it is reparented to
 * the level's player root, placed at the cart's off-anchor pose, and has its agent re-enabled and
 * god mode turned off. Setup must supply the cart before entry.
 */
using Bolt;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class DriveRailCartState : GeneralState
    {
        [SerializeField]
        private AnlingMainCharacterController playerController;

        private RailCartBehaviour _railCart;

        public void Setup(RailCartBehaviour railCartBehavior)
        {
            _railCart = railCartBehavior;
        }

        protected override void OnStateEnter(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateEnter(state);

            Transform anchor = _railCart.GetAnchor(playerController.GetMemberType());

            // Disabled before moving, so the NavMeshAgent is not driving the transform while it
            // follows the anchor.
            playerController.NavAgent.enabled = false;

            Transform t = playerController.transform;
            t.SetPositionAndRotation(anchor.position, anchor.rotation);
            t.SetParent(anchor);
        }

        protected override void OnStateExit(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateExit(state);

            LevelBase level = LevelBase.Instance;
            Transform t = playerController.transform;
            t.SetParent(level.PlayerRoot);

            (Vector3 offAnchorPosition, Quaternion offAnchorRotation) = _railCart.OffAnchor;

            Vector3 position = offAnchorPosition;
            // The drop-off is snapped to the nearest NavMesh point within 1 unit over all areas
            // (mask -1). If none is found, the raw off-anchor position is kept, as for a point 2
            // units from any mesh.
            if (NavMesh.SamplePosition(offAnchorPosition, out NavMeshHit hit, 1.0f, -1))
            {
                position = hit.position;
            }

            t.SetPositionAndRotation(position, offAnchorRotation);

            // Re-enabled only after placement, so the agent starts from the new position.
            playerController.NavAgent.enabled = true;
            playerController.GodMode(false);
        }
    }
}
