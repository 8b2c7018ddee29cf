/*
 * Holds the performing action that a move action walks toward.
 */
namespace Undying
{
    public abstract class MoveActionBase : AIBasicAction
    {
        protected IPerformingAction _nextAction;

        public IPerformingAction NextAction => _nextAction;
    }
}
