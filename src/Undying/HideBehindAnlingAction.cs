/*
 * Keeps Cody at a spot behind Anling while the enemy sensor reports danger. IsUsable requires
 * danger, and ActionAnchor supplies the spot. Each frame Perform ends the action with Success when
 * Cody is 1 unit or more from that spot, when the danger passes, or when the no-effect attack
 * becomes usable; otherwise it turns Cody toward the main player if that is enabled. It can be
 * interrupted only while the struggle-free helper is usable.
 */
using DG.Tweening;
using SGoap;
using UnityEngine;

namespace Undying
{
    public class HideBehindAnlingAction : AIBasicAction, IPerformingAction
    {
        [SerializeField] private float minDistance = 1f;
        [SerializeField] private EnemySensor enemySensor;
        [SerializeField] private NoEffectAttackAction noEffectAttackAction;
        [SerializeField] private bool needFaceToAnling;
        [SerializeField] private float rotateSpeed = 360f;
        [SerializeField] private HelpStruggleFreeAction helpStruggleFreeAction;
        private float timePerDegress;
        private Tweener rotateTweener;
        /// <summary>
        /// Built in Start from minDistance; ActionAnchor queries it each time it is read.
        /// </summary>
        private SafePositionTool _safePositionTool;

        /// <summary>
        /// Prefers a safe position found near Anling, then Anling's own position. With no Anling it
        /// returns this transform, with a third element of 1 instead of 0.5.
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                var mainPlayer = Service.CharacterService.GetAnling();
                if (mainPlayer == null)
                {
                    return (transform.position, transform.forward, 1f);
                }

                //先获取角色背后的位置
                if (_safePositionTool.Find(mainPlayer.Position, out var safePosition))
                {
                    return (safePosition, transform.forward, 0.5f);
                }

                //如果没有，则使用角色位置
                return (mainPlayer.Position, transform.forward, 0.5f);
            }
        }

        public float MoveSpeed => 3f;

        public bool SetDestinationContinuously => true;

        private bool Rotating => rotateTweener != null;

        private void Start()
        {
            _safePositionTool = new SafePositionTool(minDistance);
        }

        public override bool IsUsable()
        {
            if (!enemySensor.InDanger)
            {
                return false;
            }

            return base.IsUsable();
        }

        public override EActionStatus Perform()
        {
            var cody = Service.CharacterService.GetCody();
            // ActionAnchor is recomputed here, so a different safe spot found this frame moves the
            // target Cody is measured against.
            if (Vector3.Distance(ActionAnchor.Item1, cody.Position) >= 1f)
            {
                return EActionStatus.Success;
            }

            if (!enemySensor.InDanger)
            {
                return EActionStatus.Success;
            }

            if (noEffectAttackAction.IsUsable())
            {
                return EActionStatus.Success;
            }

            RotateMainPlayerIfNeed();

            return EActionStatus.Running;
        }

        public override bool CanAbort()
        {
            if (helpStruggleFreeAction.IsUsable())
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Turns only when the horizontal angle is 5 degrees or more. Each frame moves at most
        /// rotateSpeed times deltaTime degrees; for example 360 at 60 fps is 6 degrees a frame, so
        /// a 90 degree turn takes about 15 frames.
        /// </summary>
        private void RotateMainPlayerIfNeed()
        {
            if (!needFaceToAnling)
            {
                return;
            }

            if (Rotating)
            {
                return;
            }

            var currentFoward = transform.forward;
            currentFoward.y = 0f;
            currentFoward.Normalize();

            var toTarget = Service.CharacterService.GetMainPlayer().Position - Agent.transform.position;
            toTarget.y = 0;
            toTarget.Normalize();
            var angleBetween = Vector3.Angle(currentFoward, toTarget);
            if (angleBetween < 5f)
            {
                return;
            }

            var toRotation = Quaternion.LookRotation(toTarget, Vector3.up);
            Agent.transform.rotation = Quaternion.RotateTowards(Agent.transform.rotation, toRotation, rotateSpeed * Time.deltaTime);
        }
    }
}
