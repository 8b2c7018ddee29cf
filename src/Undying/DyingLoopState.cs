/*
 * Runs the downed (dying) phase. On entry it tells the DyingController the character is dying,
 * shows a UI notice and starts a looping timeline. Each tick it pushes the player's dying progress
 * to the controller. On exit it ends dying and stops the loop.
 */
using Cysharp.Threading.Tasks;
using Undying.GameCharacter.Player;
using Undying.HFSM;
using Undying.Service;
using UnityEngine;
using UnityEngine.Events;

namespace Undying
{
    public class DyingLoopState : GeneralState
    {
        [SerializeField]
        private GameObject playerGo;

        [SerializeField]
        private TimelineAnimationPlayerV2 dyingLoopAnimationPlayer;

        [SerializeField]
        private DyingController dyingController;

        private IPlayer _player;

        private void Start()
        {
            // Resolved in Start, so OnStateEnter depends on Start having run first.
            _player = playerGo.GetComponent<IPlayer>();
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);

            // The controller is told before the UI notice and the animation start.
            dyingController.EnterDying();

            UIService.ShowEnterDyingInform(_player.GetMemberType());

            dyingLoopAnimationPlayer.Play(default, _player);
            // Loop mode begins after Play, so the timeline repeats until StopLoop.
            dyingLoopAnimationPlayer.StartLoop();
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);

            // Copied every logic tick, so the controller never lags the player by more than one
            // tick.
            var dyingProgress = _player.DyingProgress;
            this.dyingController.UpdateDyingProgress(dyingProgress);
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);

            this.dyingController.ExitDying();

            // The async StopLoop is started and not awaited, and Stop follows right after, so the
            // timeline halts without waiting for the loop to wind down.
            this.dyingLoopAnimationPlayer.StopLoop(true).Forget();
            this.dyingLoopAnimationPlayer.Stop();
        }
    }
}
