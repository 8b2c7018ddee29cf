/*
 * String-keyed state whose OnEnter only calls the base behaviour.
 */
using Undying.HFSM;

namespace Undying
{
    public class TimerState : State<string, string>
    {
        public override void OnEnter()
        {
            base.OnEnter();
        }
    }
}
