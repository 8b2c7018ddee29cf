/*
 * Keeps the locked-on target and tells targets when they gain or lose the lock; also holds the HP
 * lock flag and exposes the lock-on radius for assisted aiming.
 */
using Undying;
using UnityEngine;

namespace Undying
{
    public abstract partial class MainCharacterController<T>
    {
        #region 锁定瞄准
        protected IAimTarget _lockOnTarget;

        public IAimTarget LockOnTarget
        {
            get { return _lockOnTarget; }
            set
            {
                // Assigning the same target does nothing. Otherwise the old target is told that
                // its lock is cancelled before the new one is told that it is aimed at.
                if (_lockOnTarget == value)
                {
                    return;
                }

                if(_lockOnTarget != null)
                    _lockOnTarget.OnBeAimedCancel();
                _lockOnTarget = value;
                if (_lockOnTarget != null)
                    _lockOnTarget.OnBeAimed();
            }
        }

        /// <summary>
        /// While true, AddAttributeValue drops Hp changes and CostHp returns early.
        /// </summary>
        public bool LockHP { get; set; } = false;

        public float AssistAimingRadius => LockOnDistance;
        
        public virtual IAimTarget GetLockOnTarget()
        {
            return _lockOnTarget;
        }
        #endregion
    }
}
