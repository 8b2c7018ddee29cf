/*
 * Runs the mad state, in which player movement input is refused and the character wanders and
 * attacks on its own. On enter it checks for a buff that can turn off random movement and auto
 * attack, sets the mad run speed and restarts both timers. When the system asks for it, an intro
 * performance plays the headache then mad_start animations before normal updates resume. During
 * normal updates, unless turned off or a movie is playing, the random direction changes and the
 * mad-hand attack fires each time its timer runs out.
 */
using SF;
using UnityEngine;

using Undying.AI;
using Undying.Service;

namespace Undying
{
    public class State_Madness : State_ControlBase
    {
        [SerializeField] private MotherPerformStateConfig motherPerformStateConfig;

        [Header("AutoAtk")] private STimer timer_autoAtk = new STimer();
        private Detector _attack;
        [Header("RandomForward")] private STimer timer_randomForward = new STimer();

        private Vector3 randomDirection;
        /// <summary>
        /// Read by other code; it changes only in NewRandomDirection.
        /// </summary>
        public Vector3 RandomDirection => randomDirection;
        private bool disableRandomMoveAndAutoAttack;

        private string[] perferAnimations = new string[]
        {
            "headache",
            "mad_start",
        };

        private Vector3 targetDirection;
        private Vector3 currentDirection;

        #region 重写函数

        /// <summary>
        /// Returning 0 refuses every movement command while mad.
        /// </summary>
        protected override int CanInputMovement(int cmd)
        {
            return 0;
        }

        protected override void OnEnterSetting()
        {
            // With the buff, the character keeps normal control: no random direction, no auto
            // attack and no intro performance.
            disableRandomMoveAndAutoAttack = user.HasBuff("CanControlBodyWhenMad");
            var targetSpeed = motherPerformStateConfig.animSpeed_mad_run;
            temp_movementMulti = targetSpeed;
            timer_autoAtk.Restart(motherPerformStateConfig.time_AutoAtk);
            timer_randomForward.Restart(motherPerformStateConfig.time_ChangeDirection);

            if (!disableRandomMoveAndAutoAttack)
            {
                NewRandomDirection();
            }

            // Clearing the system flag means the intro plays once per request, not on every later
            // entry.
            if (!disableRandomMoveAndAutoAttack && MotherStateSystem.Instance.needPlayEnterStatePerfermance)
            {
                MotherStateSystem.Instance.needPlayEnterStatePerfermance = false;
                EnterPerfermanceState();
            }
            else
            {
                // Without the intro, the current command is cancelled and normal updates start at
                // once.
                user.CancelCurrentCommand();
                perfermanceState = PerfermanceState.None;
            }
        }

        public override int OnActionTrans(Animator animator, AnimatorStateInfo stateInfo, int input)
        {
            switch ((CharacterAnimCmd)input)
            {
                // The state is already mad, so the command is refused. Other state commands go to
                // the base, which can leave for Weak, Sickness or Normal.
                case CharacterAnimCmd.EnterMadstate:
                    return 0;
                default:
                    return base.OnActionTrans(animator, stateInfo, input);
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            switch (perfermanceState)
            {
                case PerfermanceState.None:
                    base.OnStateUpdate(animator, stateInfo, layerIndex);
                    if (!disableRandomMoveAndAutoAttack && !MovieMask.Instance.IsMovieMode)
                    {
                        OnUpdateRandomForward();
                        OnUpdateAutoAtk();
                    }
                    break;
                case PerfermanceState.Playing:
                    // While playing, only the performance step runs and the base update is
                    // skipped.
                    OnUpdatePerfermance();
                    break;
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            ClearEvents();
            // Every exit from this state sends the AnlingStage2Mad event.
            EventService.Trigger("AnlingStage2Mad");
        }

        #endregion

        #region RandomForward

        private void OnUpdateRandomForward()
        {
            if (timer_randomForward.overTime)
            {
                timer_randomForward.Restart(motherPerformStateConfig.time_ChangeDirection);
                NewRandomDirection();
            }
        }

        void NewRandomDirection()
        {
            // Each axis is drawn from -1 to 1 and the vector is not normalized, so its length
            // ranges from near zero to about 1.41.
            float x = Random.Range(-1f, 1f);
            float z = Random.Range(-1f, 1f);

            randomDirection = new Vector3(x, 0, z);
        }

        #endregion

        #region AutoAtk

        void OnUpdateAutoAtk()
        {
            if (timer_autoAtk.overTime)
            {
                timer_autoAtk.Restart(motherPerformStateConfig.time_AutoAtk);
                AutoAtk();
            }
        }

        void AutoAtk()
        {
            user.DoFireWithMadHandAttack();
        }

        #endregion

        #region Performance

        private void EnterPerfermanceState()
        {
            perfermanceState = PerfermanceState.Playing;
            PlayAnimationWithRawName(user.GetAnimName(perferAnimations[0]), 0.1f);
            // The index is reset after the first animation starts; OnUpdatePerfermance compares
            // against the name at this index.
            index_perferAnim = 0;
        }

        private void ExitPerfermanceState()
        {
            perfermanceState = PerfermanceState.None;
        }

        private int index_perferAnim = 0;

        protected override void OnUpdatePerfermance()
        {
            // Steps to the next name once the current one has played through. When headache
            // finishes, mad_start starts. When mad_start finishes, the index reaches 2, past the
            // last slot, and the state returns to normal updates.
            if (_currAnima == user.GetAnimName(perferAnimations[index_perferAnim]) && animaNormalizedTime >= 1.0f)
            {
                index_perferAnim++;
                if (index_perferAnim > perferAnimations.Length - 1)
                {
                    ExitPerfermanceState();
                    return;
                }

                PlayAnimationWithRawName(user.GetAnimName(perferAnimations[index_perferAnim]), 0.1f);
            }
        }

        #endregion
    }
}
