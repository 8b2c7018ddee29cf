/*
 * Plays a timeline on the main player on entry, cancelled through a token tied to this
 * GameObject's destruction. The state may leave only after playback ends, and exit stops playback
 * if it is still running.
 */
using Cysharp.Threading.Tasks;
using Undying.HFSM;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class HeartacheState : GeneralState
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        protected override bool NeedExitTime => true;

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            animationPlayer.Play(gameObject.GetCancellationTokenOnDestroy(), CharacterService.GetMainPlayer());
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);
            if (animationPlayer.Playing)
            {
                animationPlayer.Stop();
            }
        }

        protected override bool CanExit(StateBase<string> state)
        {
            return !animationPlayer.Playing; 
        }
    }
}
