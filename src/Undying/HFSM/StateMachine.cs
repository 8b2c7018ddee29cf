using System;
using System.Collections.Generic;

namespace Undying.HFSM
{
    /// <summary>
    /// A state machine with string-named states that is itself a state, so machines nest. It
    /// starts in its start state (the first one added unless set), checks the transitions of the
    /// active state and those from any state on each logic update, then updates the active state.
    /// A requested change waits while the active state needs exit time, until it can exit.
    /// </summary>
    public class StateMachine : StateBase<string>, IStateMachine
    {
        private readonly Dictionary<string, StateBase<string>> _states = new Dictionary<string, StateBase<string>>();
        private readonly List<StateBase<string>> _stateList = new List<StateBase<string>>();
        private readonly Dictionary<string, List<Transition<string>>> _transitions = new Dictionary<string, List<Transition<string>>>();
        private readonly List<Transition<string>> _transitionsFromAny = new List<Transition<string>>();

        private string _startState;
        private string _pendingState;
        private StateBase<string> _activeState;
        private bool _activeExited;

        public StateMachine(bool needsExitTime = true, bool isGhostState = false) : base(needsExitTime, isGhostState)
        {
        }

        /// <summary>
        /// When set, each change of the active state is written to the log.
        /// </summary>
        public bool PrintLog;

        public IEnumerable<StateBase<string>> States => _stateList;

        public StateBase<string> ActiveState
        {
            get
            {
                if (_activeState == null)
                {
                    throw new InvalidOperationException($"State machine '{name}' has no active state: it was not started.");
                }
                return _activeState;
            }
        }

        public void AddState(string name, StateBase<string> state)
        {
            state.name = name;
            state.fsm = this;
            state.Init();
            if (!_states.ContainsKey(name))
            {
                _stateList.Add(state);
            }
            else
            {
                _stateList[_stateList.IndexOf(_states[name])] = state;
            }
            _states[name] = state;
            if (_startState == null)
            {
                _startState = name;
            }
        }

        public void AddState(string name,
            Action<State<string, string>> onEnter = null,
            Action<State<string, string>> onLogic = null,
            Action<State<string, string>> onExit = null,
            Func<State<string, string>, bool> canExit = null,
            bool needsExitTime = false,
            bool isGhostState = false)
        {
            AddState(name, new State(onEnter, onLogic, onExit, canExit, needsExitTime, isGhostState));
        }

        public void SetStartState(string name)
        {
            _startState = name;
        }

        public void AddTransition(string from, string to, Func<Transition<string>, bool> condition = null,
            bool forceInstantly = false)
        {
            if (!_transitions.TryGetValue(from, out var list))
            {
                list = new List<Transition<string>>();
                _transitions[from] = list;
            }
            list.Add(new Transition<string>(from, to, condition, forceInstantly));
        }

        public void AddTransitionFromAny(string to, Func<Transition<string>, bool> condition = null,
            bool forceInstantly = false)
        {
            _transitionsFromAny.Add(new Transition<string>(null, to, condition, forceInstantly));
        }

        /// <summary>
        /// Starts the machine in its start state (the root machine is started this way; a nested
        /// one starts when its parent enters it).
        /// </summary>
        public override void Init()
        {
            if (fsm == null)
            {
                OnEnter();
            }
        }

        public override void OnEnter()
        {
            if (_startState == null)
            {
                throw new InvalidOperationException($"State machine '{name}' has no states.");
            }
            _pendingState = null;
            ChangeState(_startState);
        }

        public override void OnLogic()
        {
            if (_activeState == null || _activeExited)
            {
                OnEnter();
            }

            if (_pendingState != null)
            {
                _activeState.OnExitRequest();
            }

            if (!TryTransitions())
            {
                _activeState.OnLogic();
            }
        }

        public override void OnExit()
        {
            // The active state stays readable after the machine is left; it is not exited twice.
            if (_activeState != null && !_activeExited)
            {
                _activeState.OnExit();
                _activeExited = true;
            }
            _pendingState = null;
        }

        public override void OnExitRequest()
        {
            if (!needsExitTime || _activeState == null)
            {
                fsm?.StateCanExit();
                return;
            }
            _activeState.OnExitRequest();
        }

        /// <summary>
        /// Changes to the named state at once if forced or if the active state needs no exit time;
        /// otherwise the change waits until the active state can exit.
        /// </summary>
        public void RequestStateChange(string name, bool forceInstantly = false)
        {
            if (_activeState == null || forceInstantly || !_activeState.needsExitTime)
            {
                ChangeState(name);
                return;
            }
            _pendingState = name;
            _activeState.OnExitRequest();
        }

        public void StateCanExit()
        {
            if (_pendingState != null)
            {
                var next = _pendingState;
                _pendingState = null;
                ChangeState(next);
            }
            else if (fsm != null && needsExitTime)
            {
                // A nested machine whose own state finished lets its parent go on.
                fsm.StateCanExit();
            }
        }

        private void ChangeState(string name)
        {
            if (!_states.TryGetValue(name, out var state))
            {
                throw new ArgumentException($"State machine '{this.name}' has no state '{name}'.");
            }
            _pendingState = null;
            if (PrintLog)
            {
                UnityEngine.Debug.Log($"[{this.name}] {_activeState?.name} -> {name}");
            }
            if (_activeState != null && !_activeExited)
            {
                _activeState.OnExit();
            }
            _activeState = state;
            _activeExited = false;
            state.OnEnter();
            if (state.isGhostState)
            {
                TryTransitions();
            }
        }

        private bool TryTransitions()
        {
            foreach (var transition in _transitionsFromAny)
            {
                if (transition.to == _activeState.name)
                {
                    continue;
                }
                if (TryTransition(transition))
                {
                    return true;
                }
            }

            if (_transitions.TryGetValue(_activeState.name, out var list))
            {
                foreach (var transition in list)
                {
                    if (TryTransition(transition))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool TryTransition(Transition<string> transition)
        {
            if (!transition.ShouldTransition())
            {
                return false;
            }
            var from = _activeState;
            RequestStateChange(transition.to, transition.forceInstantly);
            return _activeState != from;
        }
    }
}
