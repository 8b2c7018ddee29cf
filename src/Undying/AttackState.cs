/*
 * Runs while the attack module holds attacks and reads the active attack each tick. Hand-gun
 * attacks whose lock-on target is an IAimTarget turn on gun aim at the target's head, and any
 * lock-on target turns the user toward it. A weapon marked VisibleWhenAttack is shown through the
 * middle of the attack's progress. The state may exit once the module holds no attack; exit drops
 * any rotation callback, turns gun aim off and clears the module.
 */
using System;
using Cysharp.Threading.Tasks;
using SF;
using Undying.HFSM;
using UnityEngine;


namespace Undying
{
    public class AttackState : GeneralState
    {
        [SerializeField]
        AnlingMainCharacterController user;

        [SerializeField] AttackModule comboModule;
        int _attackAnimIndex;
        int _attackState;
        bool _animationPlayed;

        bool _isHandGunAttack;
        bool _useGunAimIK;

        /// <summary>
        /// Invoked by StopRotation(true); otherwise StopRotation just clears it.
        /// </summary>
        Action _rotateCallBack;

        protected override bool NeedExitTime => true;

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);

            if (comboModule.ActiveAttack != null)
            {
                AttackUnit activeAttack = comboModule.ActiveAttack;

                _isHandGunAttack = CheckIsHandGunAttack(activeAttack.Id);
                // True only for the two hand-gun attack ids and only while a lock-on target
                // exists.
                _useGunAimIK = _isHandGunAttack && activeAttack.LockOnTarget != null;

                if (_useGunAimIK)
                {
                    // A lock-on target that is not an IAimTarget gets no gun aim, though the
                    // rotation below still applies.
                    if (comboModule.ActiveAttack.LockOnTarget is IAimTarget)
                    {
                        IAimTarget aimTarget = (IAimTarget)comboModule.ActiveAttack.LockOnTarget;
                        Vector3 destination = aimTarget.GetAimHeadPosition;
                        user.SetGunAimEnable(true, destination);
                    }
                }

                if (activeAttack.LockOnTarget != null)
                {
                    bool isRotating = UpdateRotation(activeAttack.LockOnTarget);
                }
            }

            // 很醜的暫時修改：因為 Fire 在 pos=0 就呼叫了，這時還沒啟動武器的 VisibleWhenAttack，所以先在 pos>5% 才觸發武器 Visible
            bool shouldUpdateWeaponVisible = false;
            if (comboModule.ActiveAttack != null && comboModule.ActiveAttack.WeaponBehaviour != null)
            {
                if (comboModule.ActiveAttack.WeaponBehaviour.VisibleWhenAttack)
                {
                    float progress = comboModule.ActiveAttack.Progress;
                    // Both ends are exclusive: progress 0.5 requests visibility, while 0.03 or
                    // 0.97 do not.
                    if (progress > 0.05f && progress < 0.95f)
                    {
                        shouldUpdateWeaponVisible = true;
                    }
                }

                if (shouldUpdateWeaponVisible)
                {
                    comboModule.ActiveAttack.WeaponBehaviour.RequestVisible();
                }
            }
            
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);
            // Called with the default false, so this only discards any pending callback without
            // invoking it.
            StopRotation();
            user.SetGunAimEnable(false, Vector3.zero);
            comboModule.Clear();
        }

        protected override bool CanExit(StateBase<string> state)
        {
            // CanExit waits for the module to be empty, whereas CheckAllowExit also allows leaving
            // while the active attack reports CanExit.
            return !comboModule.HasAttack;
        }

        public bool CheckAllowExit()
        {
            if (!comboModule.HasAttack)
            {
                Debug.Log("Has Not Combo");
                return true;
            }

            if (comboModule.ActiveAttack != null && comboModule.ActiveAttack.CanExit)
            {
                return true;
            }

            return false;
        }

        public void SetAttackHit()
        {
            if (comboModule.ActiveAttack != null)
            {
                comboModule.ActiveAttack.Hit = true;
            }
        }

        private bool CheckIsHandGunAttack(string attackId)
        {
            // Exact, case-sensitive match against two ids.
            if (attackId == "HandGunAttack" || attackId == "HandGunPowerAttack")
            {
                return true;
            }

            return false;
        }

        private bool UpdateRotation(IAttackTarget attackTarget)
        {
            // A target that no longer exists is neither turned toward nor reported as rotating.
            if (!attackTarget.IsExist())
            {
                return false;
            }

            float targetRadian = SUtils.GetRadPlaneXZ(user.transform, attackTarget.Entity.transform.position);
            float targetDegree = targetRadian * Mathf.Rad2Deg;
            float attackerDegree360 = SUtils.ToDeg360(user.transform.rotation.eulerAngles.y);
            // Both angles go through SUtils.ToDeg360 and the gap is folded to the shorter arc. A
            // yaw of 350 and a target of 10 give 340, which becomes 360 - 340 = 20.
            float degreeDiff = SUtils.ToDeg360(targetDegree);
            degreeDiff = Mathf.Abs(degreeDiff - attackerDegree360);
            if (degreeDiff >= 180)
            {
                degreeDiff = (360) - degreeDiff;
            }

            // A gap above 5 degrees counts as rotating; at 5 or less the user is left as is.
            bool isRotating = degreeDiff > 5;

            if (degreeDiff > 5)
            {
                Vector3 dir = (attackTarget.Entity.transform.position - user.transform.position);
                // Zeroing y keeps the turn around the vertical axis only.
                dir.y = 0;
                var lookRotation = Quaternion.LookRotation(dir, Vector3.up);
                float deltaTime = Time.deltaTime;
                // 1440 degrees per second, so a frame of about 0.0167 turns up to about 24 degrees
                // and the 20-degree example finishes in one frame.
                float rotateSpeed = 360 * 4;
                user.transform.rotation = Quaternion.RotateTowards(user.transform.rotation, lookRotation, rotateSpeed * deltaTime);
            }
            
            return isRotating;
        }

        private void StopRotation(bool suc = false)
        {
            // With suc true, a set callback runs; without one, ExitAtk disables avoidance and an
            // error is logged. The callback is cleared either way.
            if (suc)
            {
                if (_rotateCallBack != null)
                {
                    _rotateCallBack.Invoke();
                }
                else
                {
                    ExitAtk();
                    Debug.LogError("RotateCallBack = null");
                }
            }
            _rotateCallBack = null;
        }

        void ExitAtk()
        {
            AvoidenceWeightTable.EnableStateAvoidence(false, user);
        }
    }
}
