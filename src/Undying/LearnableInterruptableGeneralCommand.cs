/*
 * Pairs a study key taken from the command type with manual interruption allowed, and derives
 * straight from GeneralCommand.
 */
using UnityEngine;

namespace Undying
{
    public class LearnableInterruptableGeneralCommand : GeneralCommand, ILearnableCommand, IInterruptableCommand
    {
        public LearnableInterruptableGeneralCommand(Undying.GameCharacter.Player.IPlayer owner, GameObject targetGameObject) : base(owner, targetGameObject)
        {
        }

        public string StudyKey => CommandType;
        public bool CanManualInterrupt => true;
    }
}
