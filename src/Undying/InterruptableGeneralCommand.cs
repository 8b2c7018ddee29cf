/*
 * A general command that can never be interrupted by hand; owner and target may be omitted and
 * then default to null.
 */
using UnityEngine;

namespace Undying
{
    public class InterruptableGeneralCommand : GeneralCommand, IInterruptableCommand
    {
        public InterruptableGeneralCommand(Undying.GameCharacter.Player.IPlayer owner = null, GameObject targetGameObject = null) : base(owner, targetGameObject)
        {
        }
        public bool CanManualInterrupt { get => false; }
    }
}
