/*
 * Moves the partner aside when it is sneaking in the moving player's path. IsUsable fires when the
 * partner is within forwardCheckRadius of a point forwardCheckDistance ahead of the player.
 * ActionAnchor offers a navmesh point one unit to the player's right, then one to the left, and
 * otherwise the player's own position. Perform returns Success at once.
 */
using UnityEngine;
using UnityEngine.AI;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying
{
    public class AvoidanceAction : AIBasicAction, IPerformingAction
    {
        [SerializeField]
        private float forwardCheckRadius = 0.3f;

        [SerializeField]
        private float forwardCheckDistance = 0.5f;
        private Vector3 _forwardPos;
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                var player = CharacterService.GetMainPlayer();
                var safePos = player.Position;
                // A 0.1 sample radius means the side point must lie almost exactly on the navmesh
                // to be accepted.
                if (NavMesh.SamplePosition(player.Position + player.GetTransform().right, out var hit, 0.1f, NavMesh.AllAreas))
                {
                    safePos = hit.position;
                }
                else
                {
                    if (NavMesh.SamplePosition(player.Position + -player.GetTransform().right, out var leftHit, 0.1f, NavMesh.AllAreas))
                    {
                        safePos = leftHit.position;
                    }
                }
                
                return (safePos, transform.forward, 0.5f);
            }
        }
        public float MoveSpeed => 1.5f;
        public bool SetDestinationContinuously => true;

        public override bool IsUsable()
        {
            var mainPlayer = CharacterService.GetMainPlayer();
            var partnerCody = CharacterService.GetPartnerPlayer();
            
            // 获取主角的forward方向位置
            if(mainPlayer == null)
            {
                return false;
            }
            
            // Computed before the sneaking check, so the gizmo keeps tracking it. Example: with
            // the defaults, the partner must be within 0.3 of a point 0.5 ahead of the player.
            _forwardPos = mainPlayer.Position + mainPlayer.GetTransform().forward * forwardCheckDistance;
            // 距离小于阈值时触发
            if (!partnerCody.IsSneaking)
            {
                return false;
            }

            // A standing player never triggers avoidance.
            if (mainPlayer.Velocity.magnitude == 0f)
            {
                return false;
            }

            return Vector3.Distance(partnerCody.Position, _forwardPos) < forwardCheckRadius && 
                   base.IsUsable();
        }

        public override SGoap.EActionStatus Perform()
        {
            return SGoap.EActionStatus.Success;
        }

     
        #region 可视化调试
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(_forwardPos, forwardCheckRadius);
        }
        #endregion
    }
}
