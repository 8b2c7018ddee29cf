using System.Collections.Generic;
using System.Linq;
using Undying;
using UnityEngine;

namespace SF
{
    /// <summary>
    /// Runs a character's states on its state animator. Each animator state named N has one state
    /// behaviour, the class named State_N (Enemy_State_N for zombies and NPCs); the current state
    /// of a layer is the behaviour of the animator's current state there, entered and exited as
    /// the animator moves between states.
    /// </summary>
    public class StateController
    {
        private readonly Component _user;
        private readonly Animator _animator;
        private readonly Dictionary<int, StateBase> _states = new Dictionary<int, StateBase>();
        private readonly Dictionary<int, StateBase> _entered = new Dictionary<int, StateBase>();

        public StateController(Component user, Animator animator)
        {
            _user = user;
            _animator = animator;
            setupStates();
        }

        /// <summary>
        /// Makes one behaviour for each state the user's kind of character has; states set up
        /// before are left as they are.
        /// </summary>
        public void setupStates()
        {
            if (_user == null)
            {
                return;
            }

            string prefix = _user is LegacyZombieAndNPCCharacter ? "Enemy_State_" : "State_";
            var types = _user.GetType().Assembly.GetTypes()
                .Where(t => typeof(StateBase).IsAssignableFrom(t) && !t.IsAbstract && t.Name.StartsWith(prefix));
            foreach (var type in types)
            {
                int hash = Animator.StringToHash(type.Name.Substring(prefix.Length));
                if (!_states.ContainsKey(hash))
                {
                    _states.Add(hash, (StateBase) ScriptableObject.CreateInstance(type));
                }
            }
        }

        /// <summary>
        /// Switches the animator's first layer to the named state.
        /// </summary>
        public void ChangeState(string stateName)
        {
            _animator.Play(stateName, 0);
            GetCurrentState(0);
        }

        /// <summary>
        /// The behaviour of the animator's current state on the layer; null when that state has
        /// none.
        /// </summary>
        public StateBase GetCurrentState(int layer = 0)
        {
            if (_animator == null)
            {
                return null;
            }

            var info = _animator.GetCurrentAnimatorStateInfo(layer);
            _states.TryGetValue(info.shortNameHash, out var current);
            _entered.TryGetValue(layer, out var previous);
            if (current != previous)
            {
                _entered[layer] = current;
                if (previous != null)
                {
                    previous.OnStateExit(_animator, info, layer);
                }
                if (current != null)
                {
                    current.OnStateEnter(_animator, info, layer);
                }
            }
            return current;
        }

        /// <summary>
        /// Sends an action (StateBase.Action_Die, Action_OnHit, ...) to the current state of the
        /// first layer; 0 when there is no state or it does not handle the action.
        /// </summary>
        public int CallStateTrans(int cmd)
        {
            var state = GetCurrentState(0);
            return state != null ? state.OnActionTrans(_animator, _animator.GetCurrentAnimatorStateInfo(0), cmd) : 0;
        }
    }
}
