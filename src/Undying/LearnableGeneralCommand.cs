/*
 * A general command whose study key is its command type string, read afresh on each access.
 */
using UnityEngine;

namespace Undying
{
    public class LearnableGeneralCommand : GeneralCommand, ILearnableCommand
    {
        public string StudyKey => CommandType;
        
        public LearnableGeneralCommand(Undying.GameCharacter.Player.IPlayer owner, GameObject targetGameObject) : base(owner, targetGameObject)
        {
        }
    }
}
