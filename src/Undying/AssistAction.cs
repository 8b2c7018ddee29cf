/*
 * Drives the partner through helping with whatever command the partner's assist request points at.
 * IsUsable admits the action only when the partner is an IPartnerCody holding an
 * AssistTargetCommand. PrePerform joins that command and starts a looping timeline animation, and
 * Perform then mirrors the main player's current command on each tick. On success, PostPerform
 * stops the loop, raises the assist event and clears the request; OnFailed also clears the request
 * and stops the loop.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using SGoap;
using Sirenix.OdinInspector;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class AssistAction : AIBasicAction, IPerformingAction
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        
        private static List<string> FixInteractIds = new()
        {
            "InteractData_Op_Plat_Tool",
            "InteractData_Op_Plat_Food",
            "InteractData_Op_Plat_Med",
            "InteractData_Op_Plat_Grind",
            "InteractData_Op_Plat_Bullet",
            "InteractData_Op_Plat_Picnic",
            "InteractData_Op_Plat_Bonfire",
            "InteractData_Op_Plat_Disassemble",
            "InteractData_Op_Plat_Fix",
            "InteractData_Repair_Plat_Tool",
            "InteractData_Repair_Plat_Food",
            "InteractData_Repair_Plat_Med",
            "InteractData_Repair_Plat_Disassemble",
            "InteractData_Repair_Faucet",
            "InteractData_Repair_Window",
            "InteractData_Repair_FrontDoor",
            "InteractData_Repair_BackDoor",
            "InteractData_Repair_BackYardTarget",
            "InteractData_Repair_WaterCollector",
            "InteractData_Repair_RvGunTarget",
            "InteractData_Repair_RvMeleeTarget",
            "InteractData_Repair_BrokenRamp",
            "InteractData_Repair_BrokenNet",
            "InteractData_Repair_PowerController",
            "InteractData_Demolish_Window",
            "InteractData_Demolish_Door",
            "InteractData_Upgrade_Plat_Tool",
            "InteractData_Upgrade_Plat_Food",
            "InteractData_Upgrade_Plat_Med",
            "InteractData_Upgrade_Plat_Disassemble",
            "InteractData_Upgrade_Plat_StorageBox",
        };
        
        /// <summary>
        /// Moves to the anchor that the assist command itself supplies, as a position and a facing,
        /// with 0.5 as the third value.
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                var iCody = CharacterService.GetPartnerPlayer() as IPartnerCody;
                var (position, forward) = iCody.AssistTargetCommand.AssistAnchor;

                return (position, forward, 0.5f);
            }
        }

        public float MoveSpeed => 3;

        public bool SetDestinationContinuously => false;

        public override bool IsUsable()
        {
            // The property pattern rejects both a partner that is not an IPartnerCody and one with
            // no pending assist command.
            if (CharacterService.GetPartnerPlayer() as IPartnerCody is not { AssistTargetCommand: not null })
            {
                return false;
            }

            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var icody = CharacterService.GetPartnerPlayer() as IPartnerCody;
            icody.AssistTargetCommand.OnPartnerJoin();
            // The animation is played without a cancellation token and stays in its loop until
            // PostPerform or OnFailed stops it.
            animationPlayer.Play(default(CancellationToken), icody);
            animationPlayer.StartLoop();
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            // The outcome follows the main player's command, not anything the partner does.
            // Completed wins over Aborted, and a command in none of the three states, or no
            // command at all, counts as failure.
            var mainCommand = CharacterService.GetMainPlayer().CurrentCommand;
            if (mainCommand == null)
            {
                return EActionStatus.Failed;
            }

            if (mainCommand.Completed)
            {
                return EActionStatus.Success;
            }

            if (mainCommand.Aborted)
            {
                return EActionStatus.Failed;
            }

            if (mainCommand.Running)
            {
                return EActionStatus.Running;
            }

            return EActionStatus.Failed;
        }

        public override bool PostPerform()
        {
            var iCody = CharacterService.GetPartnerPlayer() as IPartnerCody;
            if (iCody == null)
            {
                return false;
            }
            
            animationPlayer.StopLoop().Forget();
            var commandId = iCody.AssistTargetCommand.CommandId;
            // One assist event is raised per crafted item. A craft command with CraftItemCount 3
            // fires the event three times, any other command fires it once, and a count of 0 fires
            // none.
            var interactCount = 1;
            if (iCody.AssistTargetCommand is ICraftCommand craftCommand)
            {
                interactCount = craftCommand.CraftItemCount;
            }

            for (int i = 0; i < interactCount; i++)
            {
                EventService.TriggerAssistEvent(commandId);
            }
            
            // The command id and the count are both read above, before the request is cleared.
            iCody.ClearAssistRequest();
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            var player = CharacterService.GetPartnerPlayer() as IPartnerCody;
            player.ClearAssistRequest();
            animationPlayer.StopLoop();
        }
    }
}
