/*
 * Runs the weak state, whose only change is the weak walk speed; the base writes it to the
 * animator multiplier on entry.
 */
using UnityEngine;

namespace Undying
{
    public class State_Weak : State_ControlBase
    {
        [SerializeField] private MotherPerformStateConfig motherPerformStateConfig;

        private Vector3 targetDirection;
        private Vector3 currentDirection;


        protected override void OnEnterSetting()
        {
            var targetSpeed = motherPerformStateConfig.animSpeed_weak_walk;
            temp_movementMulti = targetSpeed;
        }
    }
}
