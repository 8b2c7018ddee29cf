/*
 * A GOAP action that keeps the partner walking to the hold-hand anchor for as long as forced
 * hand-holding is on. Each Perform moves the partner toward the anchor at a speed set by a
 * distance curve. It turns hand-holding IK on only while the NavMeshAgent's remaining distance is
 * under ikDistance. Perform returns Running except when the current FollowGoal no longer fits, and
 * both PostPerform and OnFailed switch the IK off again.
 */
using System;
using System.Globalization;
using SGoap;
using Undying.Item;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class CharacterHoldHandFollowAction : SGoap.Action, IDataBind<IPartner>, IDataBind<CharacterAIAgent>
    {
        private IPartner _player;
        private CharacterAIAgent _aiAgent;
        [SerializeField] private float chaseMoveSpeed = 3;
        [SerializeField] private float ikDistance = 0.5f;
        [SerializeField] private HoldHandService holdHandService;
        [SerializeField] private AnimationCurve multiplyCurve;
        [SerializeField] private BoolReference forceHoldHandsVariable;
        [SerializeField] private HoldHandsController holdHandsController;
        [SerializeField] private NavMeshAgent navMeshAgent;
        [SerializeField] private bool debug;
        
        public void Bind(IPartner context)
        {
            _player = context;
        }

        public void Bind(CharacterAIAgent context)
        {
            _aiAgent = context;
        }

        /// <summary>
        /// Last measured remaining distance, shown by OnGUI when debug is on.
        /// </summary>
        private float _remainDistance = 0;
        private void OnGUI()
        {
            if (debug)
            {
                GUILayout.BeginArea(new Rect(0, 0, 200, 50));
                GUILayout.BeginHorizontal();
                GUILayout.Label("RemainDistance:");
                GUILayout.Label(_remainDistance.ToString(CultureInfo.InvariantCulture));
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            }
        }

        public override bool IsUsable()
        {
            // With forced hand-holding off, the action is never usable, whatever the base checks
            // say.
            if (!forceHoldHandsVariable.Value)
            {
                return false;
            }
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            return true;
        }

        public override EActionStatus Perform()
        {
            // The early Success applies only while the current goal is a FollowGoal; under any
            // other goal the action keeps running.
            if (_aiAgent.CurrentGoalInstance is FollowGoal followGoal)
            {
                if (!followGoal.GoalConditionFit)
                {
                    return EActionStatus.Success;
                }
            }
            
            var playerPos = GetHoldHandsFollowPosition();
            var distance = Vector3.Distance(transform.position, playerPos);
            // The curve scales chaseMoveSpeed: at a distance where the curve gives 0.5, the
            // default speed of 3 becomes 1.5.
            var moveSpeed = CalculateMoveSpeed(distance);
            
            _player.MoveToward(playerPos, moveSpeed, Time.deltaTime, 0.1f);

            // While a path is still being computed, 10 is used in place of the remaining distance,
            // so IK stays off until a real path length is known (for ikDistance below 10).
            _remainDistance = !navMeshAgent.pathPending ? navMeshAgent.remainingDistance : 10; 
            if (_remainDistance < ikDistance)
            {
                holdHandsController.HoldHandsActive = true;
            }
            else
            {
                holdHandsController.HoldHandsActive = false;
            }
            
            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            holdHandsController.HoldHandsActive = false;
            return true;
        }

        public override void OnFailed()
        {
            holdHandsController.HoldHandsActive = false;
            base.OnFailed();
        }

        private Vector3 GetHoldHandsFollowPosition()
        {
            return holdHandService.GetPartnerHoldHandAnchor().position;
        }

        /// <summary>
        /// The curve is evaluated at the straight-line distance, not at the NavMesh path length.
        /// </summary>
        private float CalculateMoveSpeed(float distance)
        {
            return chaseMoveSpeed * multiplyCurve.Evaluate(distance);
        }
    }
}
