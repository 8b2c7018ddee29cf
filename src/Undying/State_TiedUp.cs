/*
 * Runs the tied-up state: the NavMesh agent is disabled on entry and re-enabled on exit, and only
 * ExitState is accepted, which returns to Normal. While held by an evil vine catch context, the
 * caught animation plays once after more than 1 s in the state. The push-back animation plays once
 * after the context reports a push back.
 */
using UnityEngine;

namespace Undying
{
    public class State_TiedUp : AnlingStateBase
    {
        UnityEngine.AI.NavMeshAgent _agent;
        float _stateStartTime;
        bool _caughtAnimPlayed;
        bool _pushBackAnimPlayed;

        public override int OnActionTrans(Animator animator, AnimatorStateInfo stateInfo, int input)
        {
            if (input == (int)CharacterAnimCmd.ExitState)
            {
                changeState("Normal");
                return 1;
            }
            // Every other command is refused without going to the base.
            return 0;
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            _agent = user.GetComponent<UnityEngine.AI.NavMeshAgent>();
            _agent.enabled = false;
            _caughtAnimPlayed = false;
            _pushBackAnimPlayed = false;
            // Recorded so the caught animation can wait 1 s from entry.
            _stateStartTime = Time.time;
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);
            if (user.CatchContext is EvilVineCatchContext ctx)
            {
                var dir = (ctx.Catcher.Position - ctx.CatcherTarget.Position).normalized;
                if (Time.time - _stateStartTime > 1f && !_caughtAnimPlayed)
                {
                    user.AnimatorProxy.CrossFade("mom_normal_evilvine_caught", 0.1f);
                    _caughtAnimPlayed = true;
                }
                if (ctx.PushBacked && !_pushBackAnimPlayed)
                {
                    user.AnimatorProxy.CrossFade("mom_be_push_back", 0.1f);
                    _pushBackAnimPlayed = true;
                }
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Re-enables the agent that was found and disabled on entry.
            _agent.enabled = true;
            base.OnStateExit(animator, stateInfo, layerIndex);
        }
    }
}
