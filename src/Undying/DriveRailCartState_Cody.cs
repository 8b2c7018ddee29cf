/*
 * Seats the Cody controller on a rail cart. Entry turns on god mode, disables the agent through
 * NavmeshAgentEnable, and snaps and parents the character to the cart anchor for its member type.
 * Exit reparents to the level's own transform and places the character at the off-anchor pose
 * without NavMesh snapping. It then re-enables the agent and turns god mode off. Setup must supply
 * the cart before entry.
 */
using UnityEngine;

namespace Undying
{
    public class DriveRailCartState_Cody : GeneralState
    {
        [SerializeField]
        private CodyMainCharacterController playerController;

        private RailCartBehaviour _railCart;

        public void Setup(RailCartBehaviour railCartBehavior)
        {
            _railCart = railCartBehavior;
        }

        protected override void OnStateEnter(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateEnter(state);

            Transform anchor = _railCart.GetAnchor(playerController.GetMemberType());

            playerController.GodMode(true);
            playerController.NavmeshAgentEnable = false;

            Transform t = playerController.transform;
            t.SetPositionAndRotation(anchor.position, anchor.rotation);
            t.SetParent(anchor);
        }

        protected override void OnStateExit(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateExit(state);

            LevelBase level = LevelBase.Instance;
            Transform t = playerController.transform;
            t.SetParent(level.transform);

            (Vector3 offAnchorPosition, Quaternion offAnchorRotation) = _railCart.OffAnchor;
            t.SetPositionAndRotation(offAnchorPosition, offAnchorRotation);

            playerController.NavmeshAgentEnable = true;
            playerController.GodMode(false);
        }
    }
}
