/*
 * Action that puts the NPC on alert toward its current target and keeps it turning to face that
 * target. It succeeds as soon as FindTarget returns a different or missing target. If the same
 * target stays for relationshipDeteriorationTime seconds, it sets the NPC's friendship to Hate and
 * succeeds. The alert state ends in OnEnd.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class NPCAlert : Action
    {
        [SerializeField] private float relationshipDeteriorationTime = 5f;
        
        private NPCController _npcController;

        private GameObject _alertTargetCache;

        private float _timer;

        public override void OnStart()
        {
            _npcController = GetComponent<NPCController>();
            // FindTarget is dereferenced directly here, so the task expects a target to exist when
            // it starts.
            var target = _npcController.FindTarget().GetTransform().gameObject;
            _npcController.StartAlert(target);
            _alertTargetCache = target;
            _timer = relationshipDeteriorationTime;
            base.OnStart();
        }

        public override TaskStatus OnUpdate()
        {
            SearchTargetUser target = _npcController.FindTarget();
            GameObject targetGo = null;
            if (target != null)
            {
                targetGo = target.GetTransform().gameObject;
            }

            // Compares GameObjects, so a lost target becomes null here and no longer matches the
            // cached one.
            if (_alertTargetCache != targetGo)
            {
                return TaskStatus.Success;
            }
            
            
            // Each update subtracts one frame's deltaTime; with 5 seconds at 60 fps, the timer
            // reaches zero after about 300 updates.
            if (_timer > 0)
            {
                _timer -= Time.deltaTime;
            }
            else
            {
                NPCService.SetNpcFriendshipToLv(_npcController.NpcId, NpcRelationshipV2.Hate);
                return TaskStatus.Success;
            }

            
            _npcController.Locomotion.StartRotYTo(_alertTargetCache.transform.position);
            
            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            _npcController.EndAlert();
            base.OnEnd();
        }
    }
}
