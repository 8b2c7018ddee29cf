/*
 * Carries the agent across an off-mesh link. The action is usable only while the NavMesh agent
 * sits on one; it plays the jump animation on the partner, runs until that ends, and then
 * completes the link so the agent resumes on the far side.
 */
using System.Threading;
using SGoap;
using Undying.GameCharacter.Player;
using Undying.GameData;
using Undying.Service;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class JumpGapAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>
    {
        [SerializeField] private AnimationPlayer jumpAnimationPlayer;

        private ObstacleAvoidanceAgent avoidanceAgent;
        
        public void Bind(ObstacleAvoidanceAgent context)
        {
            avoidanceAgent = context;
        }
        
        public override bool IsUsable()
        {
            // Bind must have supplied the agent before this check is made.
            if (!avoidanceAgent.NativeAgent.isOnOffMeshLink)
            {
                return false;
            }
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var partner = CharacterService.GetPartnerPlayer();
            jumpAnimationPlayer.Play(default(CancellationToken), partner);
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            if (jumpAnimationPlayer.Playing)
            {
                return EActionStatus.Running;
            }
            return EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            // The link is completed only once Perform has seen the animation stop.
            avoidanceAgent.NativeAgent.CompleteOffMeshLink();
            return base.PostPerform();
        }
    }
}
