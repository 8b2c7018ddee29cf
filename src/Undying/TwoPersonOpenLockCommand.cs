/*
 * A player command for the two-person lock. It is a GeneralCommand built from an owner and a
 * target GameObject, and it also carries the TwoPersonLockBehaviour to open, exposed read-only
 * through TargetLock.
 */
using Undying.Actor;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// 合力开门玩家指令
    /// </summary>
    public class TwoPersonOpenLockCommand : GeneralCommand
    {
        private TwoPersonLockBehaviour _targetLock;
        public TwoPersonLockBehaviour TargetLock => _targetLock;
        public TwoPersonOpenLockCommand(GameCharacter.Player.IPlayer owner, GameObject targetGameObject, TwoPersonLockBehaviour targetLock) : base(owner, targetGameObject)
        {
            _targetLock = targetLock;
        }
    }
}
