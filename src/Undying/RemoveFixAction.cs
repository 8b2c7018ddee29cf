/*
 * Planner action in which the partner removes a fix from a fixable object. It is usable only while
 * the partner's current RemoveFixCommand is running and its target is fixed. PrePerform captures
 * that command and plays the timeline animation at a speed scaled by the partner's action rate and
 * the build speed. Perform reports Running until the animation stops. PostPerform completes the
 * command, tells the target, hands out any output materials and fires the interaction event.
 * OnFailed aborts the command and stops the animation. ActionAnchor gives the position and facing
 * to approach.
 */
using System.Linq;
using UnityEngine;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    public class RemoveFixAction : AIBasicAction, IPerformingAction
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        private RemoveFixCommand _command;
        
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                var player = CharacterService.GetPartnerPlayer();
                // Faces from the partner toward the target's anchor. Without a RemoveFixCommand it
                // falls back to this action's own transform. The third value is 0.5 in both cases.
                var command = player.CurrentCommand as RemoveFixCommand;
                if (command != null)
                {
                    var targetPos = command.Target.Anchor.position;
                    var forward = targetPos - player.Position;
                    return (targetPos, forward, 0.5f);
                }

                var trans = transform;
                return (trans.position, trans.forward, 0.5f);
            }
        }
        
        public float MoveSpeed => 3.0f;
        public bool SetDestinationContinuously => false;
        private IProgressReader Reader { get; set; }

        public override bool IsUsable()
        {
            var player = CharacterService.GetPartnerPlayer();
            if (player == null)
            {
                return false;
            }

            if (player.CurrentCommand is RemoveFixCommand command && command.Running)
            {
                if (command.Target == null)
                {
                    return false;
                }
                if (!command.Target.HasFixed)
                {
                    return false;
                }
                
                // Every command-specific check must pass before the base usability rules are
                // consulted.
                return base.IsUsable();
            }

            return false;
        }

        public override bool PrePerform()
        {
            var player = CharacterService.GetPartnerPlayer();
            if (player.CurrentCommand is RemoveFixCommand command)
            {
                // PostPerform and OnFailed use _command, so they rely on this assignment having
                // taken place.
                this._command = command;
            }

            animationPlayer.Play(default,player);
            
            // For example, an action speed rate of 1.2 times a build speed scale of 1.5 plays the
            // animation at 1.8 times normal speed.
            var playerSpeedScale = player.GetActionSpeedRate() * CodyService.BuildSpeedScale;
            animationPlayer.SetSpeed(playerSpeedScale);
            return base.PrePerform();
        }

        public override SGoap.EActionStatus Perform()
        {
            if (Reader != null)
            {
                // Mirrors the animation progress to any attached reader while the action runs.
                Reader._Progress = animationPlayer.GetProgress();
            }

            if (!animationPlayer.Playing)
            {
                return SGoap.EActionStatus.Success;
            }
            
            return SGoap.EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            _command.SetComplete();

            _command.Target.OnRemoveFix();
            ItemMaterial[] materials = _command.Target.RemoveFixOutput;
            if (materials != null)
            {
                foreach (var item in materials.Select(x => ItemService.CreateItemInfo(x.ItemId,x.Count)))
                {
                    if (!InventoryService.TryReceiveTeamItem(item))
                    {
                        // Output the team inventory refuses is dropped within a radius of 1 around
                        // this action's position.
                        ItemService.DropItemAtCircleRandom(item, transform.position, 1.0f);
                    }
                }

                var player = CharacterService.GetPartnerPlayer();
                // The interaction event fires only when the target has an output array.
                EventService.TriggerInteract(_command.Target.RemoveFixInteractId, player.GetMemberType().ToString());
            }

            Reader = null;
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            _command.SetAborted();
            animationPlayer.Stop();
            
            Reader = null;
        }
    }
}
