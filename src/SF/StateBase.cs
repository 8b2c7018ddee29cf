using Undying;
using UnityEngine;

namespace SF
{
    /// <summary>
    /// An animator state's behaviour for the framework's characters: it knows its animator and
    /// the character on it, answers actions sent to the state (dying, being hit, ...), switches
    /// the animator to other states, and advances the state's events as its animation plays.
    /// </summary>
    public class StateBase : ScriptableObject
    {
        public const int Action_Die = 1;
        public const int Action_OnHit = 2;

        protected Animator animator;

        private IStateEvents _stateEvents;
        private int _lastPlayTimes;

        /// <summary>
        /// The character the animator belongs to.
        /// </summary>
        protected LegacyZombieAndNPCCharacter user => getUser<LegacyZombieAndNPCCharacter>();

        public T getUser<T>() where T : class
        {
            return animator != null ? animator.GetComponentInParent<T>() : null;
        }

        /// <summary>
        /// Answers an action sent to the state; 0 when it is not handled.
        /// </summary>
        public virtual int OnActionTrans(Animator animator, AnimatorStateInfo stateInfo, int input)
        {
            return 0;
        }

        /// <summary>
        /// Switches the animator to the named state.
        /// </summary>
        protected void changeState(string stateName)
        {
            if (animator != null)
            {
                animator.Play(stateName);
            }
        }

        /// <summary>
        /// Whether the animator's first layer is in the named state.
        /// </summary>
        protected bool CheckStateName(string stateName)
        {
            return animator != null && animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
        }

        public void SetStateEvents(IStateEvents stateEvents)
        {
            _stateEvents = stateEvents;
        }

        /// <summary>
        /// Advances the state's events to the play time; a higher play count is a new loop.
        /// </summary>
        protected void UpdateEvents(int playTimes, float playTime)
        {
            bool newLoop = playTimes > _lastPlayTimes;
            _lastPlayTimes = playTimes;
            _stateEvents?.updateEvents(playTime, newLoop);
        }

        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            this.animator = animator;
            _lastPlayTimes = 0;
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            this.animator = animator;
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
