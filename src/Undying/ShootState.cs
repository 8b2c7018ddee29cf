/*
 * Plays the shooting timeline and holds the state until the director reports that it stopped, then
 * tells Cody the shot ended.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
    public class ShootState : GeneralState
    {
        [SerializeField]
        private CodyMainCharacterController cody;
        [SerializeField]
        private PlayableDirector director;

        private bool _shootFinish;
        protected override bool NeedExitTime => true;

        protected override void OnStateEnter(HFSM.StateBase<string> state)
        {
            _shootFinish = false;
            // Subscribed before Play so that a stop is never missed.
            director.stopped += OnStopped;
            director.Play();
            base.OnStateEnter(state);
        }
        
        protected override void OnStateExit(HFSM.StateBase<string> state)
        {
            // Unsubscribing before Stop keeps an interrupted shot from being marked finished; the
            // timeline is stopped only when it was cut short.
            director.stopped -= OnStopped;
            if (!_shootFinish)
            {
                director.Stop();
            }
            cody.OnShootEnd();
            
            base.OnStateExit(state);
        }

        private void OnStopped(PlayableDirector d)
        {
            _shootFinish = true;
        }
        
        protected override bool CanExit(HFSM.StateBase<string> state)
        {
            return _shootFinish;
        }
    }
}
