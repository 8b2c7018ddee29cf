/*
 * Plays a zombie's push animation when a grab ends and knocks the caught target down partway
 * through. Play starts the cross-fade, tells the target the push has begun, stops the QTE and
 * starts a half-second cooldown. Update then runs each frame, fires the knock-down once and sets
 * Finished near the end of the clip.
 */
using Undying;
using Undying.GameCharacter.Enemy;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// 硬直结束，执行推倒
    /// </summary>
    public class PushPlayerExitCatchAnimator : ICatchExitAnimator
    {
        private ZombieCatchContext _catchContext;
        private EnemyController _pusher;
        private IPushTarget _bePushed;
        public bool Finished { get; private set; }

        private Cooldown _protectExitTimer = new Cooldown(0.5f);

        private string _animationId;
        private bool pushed;

        /// <summary>
        /// Both casts use as, so a catcher that is not an EnemyController or a target that is not
        /// an IPushTarget leaves the field null.
        /// </summary>
        public PushPlayerExitCatchAnimator(ZombieCatchContext zombieCatchContext, string animationId)
        {
            _catchContext = zombieCatchContext;
            _pusher = _catchContext.Catcher as EnemyController;

            _bePushed = _catchContext.CatcherTarget as IPushTarget;
            _animationId = animationId;
        }

        public void Play()
        {
            LogService.Log("超过抓取退出时间,退出State_Caught状态", LogLabelType.AI);
            PlayAnimation(_animationId);
            _bePushed.OnBePushedStart();

            QTEService.StopQte();
            _protectExitTimer.EnterCooldown();
            EventBus.EventBusSystem.Instance.Trigger("StruggleFailed", "Anling");
        }

        public void Update(float deltaTime)
        {
            _pusher.Locomotion.SetObstacleEnable(false);

            // Checks start only after the 0.5 s cooldown, which outlasts the 0.1 s cross-fade.
            // While the animator is in any other state, nothing fires and Finished stays false.
            if (_protectExitTimer.OverTime(deltaTime))
            {
                if (_pusher.AnimatorProxy.IsName(_pusher.GetAnimName(_animationId)))
                {
                    var progress = _pusher.AnimaController.GetCurrentAnimatorStateInfo(0).normalizedTime;
                    // Using normalizedTime on layer 0, the knock-down fires once past 60% of the
                    // clip, guarded by pushed, and Finished is set past 99%.
                    if (progress > 0.6f && !pushed)
                    {
                        _bePushed.OnBePushed();
                        pushed = true;
                    }

                    if (progress > 0.99f)
                    {
                        Finished = true;
                    }
                }
            }
        }

        private void PlayAnimation(string anima)
        {
            anima = _pusher.GetAnimName(anima);
            _pusher.AnimaController.CrossFade(anima, 0.1f);
        }
    }
}
