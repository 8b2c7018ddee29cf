/*
 * The partner-side counterpart of the two-person lock command. Besides the GeneralCommand owner
 * and target, it keeps a read-only link to the main TwoPersonOpenLockCommand it is paired with.
 */
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// 合力开门搭档指令
    /// </summary>
    public class TwoPersonOpenLockCommandPartner : GeneralCommand
    {
        public TwoPersonOpenLockCommand MainCommand { get;}
        
        public TwoPersonOpenLockCommandPartner(GameCharacter.Player.IPlayer owner, GameObject targetGameObject, TwoPersonOpenLockCommand mainCommand) : base(owner, targetGameObject)
        {
            MainCommand = mainCommand;
        }
    }
}
