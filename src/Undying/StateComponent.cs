/*
 * Base MonoBehaviour that owns a state object and routes its lifecycle through overridable hooks
 * and optional delegates. Entry runs preOnEnter, then the subclass hook, then onEnter; exit runs
 * the hook and then onExit; logic runs onLogic. Exit is allowed by default unless a canExit
 * delegate says otherwise.
 */
using Cysharp.Threading.Tasks;
using System;
using Undying.HFSM;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public abstract class StateComponent<T, TStateId> : MonoBehaviour where T : StateBase<TStateId>
    {
        protected T _state;

        public T State => _state;

        public Action<StateBase<TStateId>> preOnEnter;
        public Action<StateBase<TStateId>> onEnter;
        public Action<StateBase<TStateId>> onLogic;
        public Action<StateBase<TStateId>> onExit;
        public Func<StateBase<TStateId>, bool> canExit;

        protected virtual void Awake()
        {
        }

        protected void OnEnter(StateBase<TStateId> state)
        {
            preOnEnter?.Invoke(state);
            OnStateEnter(state);
            onEnter?.Invoke(state);
        }

        /// <summary>
        /// Subclasses that override this call the base so the onLogic delegate still runs.
        /// </summary>
        protected virtual void OnLogic(StateBase<TStateId> state)
        {
            onLogic?.Invoke(state);
        }
        
        protected void OnExit(StateBase<TStateId> state)
        {
            OnStateExit(state);
            onExit?.Invoke(state);
        }

        protected virtual bool CanExit(StateBase<TStateId> state)
        {
            return canExit is null || canExit(state);
        }

        protected virtual void OnStateEnter(StateBase<TStateId> state)
        {
            
        }
        
        protected virtual void OnStateExit(StateBase<TStateId> state)
        {
            
        }

        public void RegisterStateCallback(Action<StateBase<TStateId>> onEnter = null,
            Action<StateBase<TStateId>> onLogic = null,
            Action<StateBase<TStateId>> onExit = null,
            Func<StateBase<TStateId>, bool> canExit = null)
        {
            // Replaces all four delegates, so omitted arguments clear earlier ones; preOnEnter is
            // left untouched.
            this.onEnter = onEnter;
            this.onLogic = onLogic;
            this.onExit = onExit;
            this.canExit = canExit;
        }
    }
}
