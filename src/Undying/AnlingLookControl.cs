/*
 * Decides when the character glances at Cody, each fixed step, from the LookState passed in
 * through SyncState. In Normal, it sends the Bolt custom event "NormalToLook" at once when Cody
 * sits on the sofa within lookMaxDistance, or when the cooldown left by the last look runs out. In
 * InLook, it keeps the aim proxy on Cody and sends "LookToNormal" when looking is no longer
 * allowed or the distance-based duration has passed. The state itself only changes once SyncState
 * reports it back.
 */
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    public class AnlingLookControl : MonoBehaviour
    {
        [SerializeField] private FloatConstant lookCD;
        [SerializeField] private FloatVariable distance;
        [SerializeField] private FloatConstant lookMaxDistance;
        [SerializeField] private Transform codyHeadProxy;
        // 曲线自变量为Distance（0~1），因变量为LookDuration（单位秒）
        [SerializeField] private AnimationCurve lookDurationCurve;
        // 运行时
        private LookState _lookState;
        /// <summary>
        /// Starts at zero and is armed only by LookToNormal, with lookCD.
        /// </summary>
        private float lookCooldownTimer;
        /// <summary>
        /// Seconds spent in the current look; LookToNormal resets it.
        /// </summary>
        private float lookTime;

        /// <summary>
        /// Nothing fires here; FixedUpdate reacts to the new state on its next step.
        /// </summary>
        public void SyncState(LookState lookState)
        {
            _lookState = lookState;
        }

        private void FixedUpdate()
        {
            bool anlingCanLook = CheckAnlingCanLookCody();
            switch (_lookState)
            {
                case LookState.Normal:
                    if (GameCharacter.CodyService.HaveCody && anlingCanLook)
                    {
                        // 借机给玩家一点引导
                        if (GameCharacter.CodyService.IsSitOnSofa && distance.Value < lookMaxDistance.Value)
                        {
                            // This fires on every fixed step while the condition holds and
                            // _lookState is still Normal, and it skips the cooldown countdown for
                            // that step.
                            Bolt.CustomEvent.Trigger(gameObject, "NormalToLook");
                            return;
                        }
                        // 确认与Cody距离足够近，且归位CD结束，进入看Cody状态
                        if (lookCooldownTimer > 0)
                        {
                            lookCooldownTimer -= Time.fixedDeltaTime;
                            // Example: a lookCD of 3 s at 0.02 s steps reaches zero after about
                            // 150 steps. The event fires on that single step, because the timer
                            // then stays at or below zero.
                            if (lookCooldownTimer <= 0)
                            {
                                Bolt.CustomEvent.Trigger(gameObject, "NormalToLook");
                            }
                        }
                    }
                    break;
                case LookState.InLook:
                    if (!anlingCanLook)
                    {
                        LookToNormal();
                        break;
                    }
                    // 在看的过程中Cody移动，需要更新看的Animator的AimTarget
                    codyHeadProxy.position = GameCharacter.CodyService.Position + new Vector3(0, 0.8f, 0);
                    // This keeps growing in the sofa case below. Once that case stops holding, the
                    // whole time spent looking counts against the duration.
                    lookTime += Time.fixedDeltaTime;
                    // 如果Cody坐在沙发上且距离小于某个值，不会触发归位
                    if (GameCharacter.CodyService.IsSitOnSofa && distance.Value < lookMaxDistance.Value)
                    {
                        break;
                    }
                    // 确认已经看一段时间，结束看，进入归位状态
                    float lookDuration = lookDurationCurve.Evaluate(distance.Value);
                    if (lookTime > lookDuration)
                    {
                        LookToNormal();
                    }
                    break;
            }
        }

        #region Helper Method

        /// <summary>
        /// 检查安齿是否可以看Cody
        /// </summary>
        bool CheckAnlingCanLookCody()
        {
            // Looking is allowed only outside battle, and only while the Anling service reports
            // idle, running or crafting.
            return !GameStateService.InBattle && (AnlingService.IsIdle || AnlingService.IsRunning || AnlingService.IsCrafting);
        }

        private void LookToNormal()
        {
            // Resetting lookTime and arming the cooldown here makes the next Normal phase wait
            // lookCD seconds before asking for another look.
            Bolt.CustomEvent.Trigger(gameObject, "LookToNormal");
            lookTime = 0;
            lookCooldownTimer = lookCD.Value;
        }

        #endregion
    }
}
