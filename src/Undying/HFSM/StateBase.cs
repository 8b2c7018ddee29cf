namespace Undying.HFSM
{
    /// <summary>
    /// A state of a hierarchical state machine. A state that needs exit time stays active after a
    /// change is requested until it tells its machine that it can exit; a ghost state is left at
    /// once through the first transition that is open.
    /// </summary>
    public class StateBase<TStateId>
    {
        public bool needsExitTime;

        public bool isGhostState;

        public TStateId name;

        public IStateMachine fsm;

        public StateBase(bool needsExitTime, bool isGhostState = false)
        {
            this.needsExitTime = needsExitTime;
            this.isGhostState = isGhostState;
        }

        public virtual void Init()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnLogic()
        {
        }

        public virtual void OnExit()
        {
        }

        /// <summary>
        /// Called while a change away from this state waits; a state that can leave at once says so.
        /// </summary>
        public virtual void OnExitRequest()
        {
            if (!needsExitTime)
            {
                fsm?.StateCanExit();
            }
        }
    }
}
