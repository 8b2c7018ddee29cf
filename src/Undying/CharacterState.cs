/*
 * Specializes the generic State with both type parameters fixed to string, adding no behaviour of
 * its own.
 */
using System;
using Undying.HFSM;

namespace Undying
{
    public class CharacterState : State<string, string>
    {
        public CharacterState() : base()
        {
        }

        /// <summary>
        /// Every callback defaults to null and both flags to false; all arguments pass unchanged to
        /// the base constructor.
        /// </summary>
        public CharacterState(Action<State<string, string>> onEnter = null,
            Action<State<string, string>> onLogic = null,
            Action<State<string, string>> onExit = null,
            Func<State<string, string>, bool> canExit = null,
            bool needsExitTime = false,
            bool isGhostState = false) : base(
            onEnter,
            onLogic,
            onExit,
            canExit,
            needsExitTime,
            isGhostState)
        {
            
        }
    }
}
