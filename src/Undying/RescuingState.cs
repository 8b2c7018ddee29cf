/*
 * Runs Cody's rescue of a target. Entry takes one unit of a medicine item from the common
 * inventory and starts a rescue context and an animation. Logic passes the animation's progress to
 * the target, and the context completes when the animation stops. Setup supplies the target and
 * the parent state machine, which is asked to move to "Exit" when the rescue cannot go on.
 */
using Cysharp.Threading.Tasks;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.HFSM;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class RescuingState : GeneralState
    {
        [SerializeField]
        private UnityEngine.GameObject playerGo;
        
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;
        
        private IPlayer _player;

        private RescueContext _rescueContext;

        private IRescueTarget _rescueTarget;

        private StateMachine _stateMachine;
        private bool _costItemFail;

        public void Setup(IRescueTarget target, StateMachine sm)
        {
            _rescueTarget = target;
            _stateMachine = sm;
        }

        private void Start()
        {
            // Resolved once at Start; entry depends on it, since both the rescuer and the speed
            // come from it.
            _player = playerGo.GetComponent<IPlayer>();
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            _costItemFail = false;
            if (!InventoryService.CommonInventory.TryProvideItem("Item_Medicine_External_T01", 1, out var it))
            {
                _costItemFail = true;
                // Without the item, no context is created and nothing plays; the next logic tick
                // sends the machine to "Exit".
                return;
            }
            
            _rescueContext = new RescueContext(_rescueTarget, _player as IRescuer);
            _rescueContext.SetRescueToolItem(it);
            animationPlayer.Play(gameObject.GetCancellationTokenOnDestroy(), _player);
            var actionSpeed = _player.GetActionSpeedRate() * CodyService.RescueSpeedScale;
            animationPlayer.SetSpeed(actionSpeed);
        }
        
        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);
            // _costItemFail is tested first, so the context, which is null after a failed entry,
            // is never read. Any context state other than Working also ends the state.
            if (_costItemFail || _rescueContext.CurrentState != RescueContext.RescueState.Working)
            {
                _stateMachine.RequestStateChange("Exit", true);
                return;
            }
            var progress = animationPlayer.GetProgress();
            _rescueContext.RescueTarget.UpdateRescueProgress(progress);
            if (!animationPlayer.Playing)
            {
                _rescueContext.Complete();
            }
        }
        
        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);
            if (_rescueContext != null)
            {
                // A target that still needs rescue at exit has its rescue cancelled; clearing the
                // context makes the next entry start fresh and lets a later exit skip this block.
                if (_rescueContext.RescueTarget.NeedBeRescued)
                {
                    _rescueContext.Cancel();
                }
                _rescueContext = null;
            }
        }
    }
}
