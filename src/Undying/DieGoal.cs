/*
 * A goal that fits as soon as the given player is dead and asks to be performed immediately.
 */
using Undying.GameCharacter.Player;
using SGoap;

namespace Undying
{
    public class DieGoal : GoalInstance
    {
        private readonly IPlayer _player;

        public DieGoal(Goal goal, IPlayer p) : base(goal)
        {
            _player = p;
        }

        public override bool NeedPerformImmediately => true;

        public override bool GoalConditionFit => _player.Dead;
    }
}
