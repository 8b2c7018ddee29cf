/*
 * Watches a zombie catch while the player struggles. Setup hands in the root and caught state
 * machines and the catch context. Each tick, a missing context sends the root machine back to
 * "Normal". Once the QTE is finished and the context is not yet exiting, the caught machine is
 * asked for "KnifePush" or "Push", depending on whether the IKnifeOwner has a knife.
 */
using Undying.HFSM;
using UnityEngine;

namespace Undying
{
    public class CaughtByZombieStruggleState : GeneralState
    {
        [SerializeField]
        private GameObject mainCharacter;

        private StateMachine _rootStateMachine;
        private StateMachine _caughtStateMachine;
        private ZombieCatchContext _catchContext;
        private IKnifeOwner _knifeOwner;

        private void Start()
        {
            _knifeOwner = mainCharacter.GetComponent<IKnifeOwner>();
        }

        public void Setup(StateMachine rootSM, StateMachine caughtSM, ZombieCatchContext catchContext)
        {
            _rootStateMachine = rootSM;
            _caughtStateMachine = caughtSM;
            _catchContext = catchContext;
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);

            // 如果 _catchContext == null 表示是中途進入 CatchState，需回到 NormalState
            if (_catchContext == null)
            {
                _rootStateMachine.RequestStateChange("Normal");
                return;
            }

            if (!_catchContext.Exiting && _catchContext.QteFinished)
            {
                // The request repeats each tick until the context reports Exiting or the state
                // changes.
                _caughtStateMachine.RequestStateChange(_knifeOwner.HaveKnife ? "KnifePush" : "Push");
            }
        }
    }
}
