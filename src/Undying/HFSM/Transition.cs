using System;

namespace Undying.HFSM
{
    /// <summary>
    /// A change from one state to another, taken when its condition holds (always when it has none).
    /// A forced transition does not wait for the exit time of the state it leaves.
    /// </summary>
    public class Transition<TStateId>
    {
        public TStateId from;
        public TStateId to;
        public bool forceInstantly;
        public Func<Transition<TStateId>, bool> condition;

        public Transition(TStateId from, TStateId to, Func<Transition<TStateId>, bool> condition = null,
            bool forceInstantly = false)
        {
            this.from = from;
            this.to = to;
            this.condition = condition;
            this.forceInstantly = forceInstantly;
        }

        public bool ShouldTransition()
        {
            return condition == null || condition(this);
        }
    }
}
