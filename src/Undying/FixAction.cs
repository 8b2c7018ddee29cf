/*
 * Has the partner repair a fixable target, either as the worker or, when IsHelp is set, as a
 * helper to the main player. IsUsable needs a target that is not already fixed. In normal mode,
 * PrePerform checks each required material against the target's storages, reserves them through a
 * FixContext and plays the fix timeline at a speed taken from the partner's action rate, and
 * Perform succeeds when that timeline ends. In help mode, the animation loops for as long as the
 * main player's current command runs. PostPerform applies the fix or only reports the interaction,
 * then clears the target, reader and mode.
 */
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class FixAction : AIBasicAction, IPerformingAction
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 fixAnimationPlayer;

        private FixContext _fixContext;
        
        /// <summary>
        /// When a target exists, the facing is the direction from the partner to the target's
        /// anchor, not the anchor's own forward.
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                if (FixTarget == null)
                {
                    Transform self = this.transform;
                    return (self.position, self.forward, 0.5f);
                }
                
                IPartner partner = CharacterService.GetPartnerPlayer();
                Vector3 pos = FixTarget.Anchor.position;
                Vector3 dir = pos - partner.Position;
                return (pos, dir, 0.5f);
            }
        } 
        
        public float MoveSpeed => 3f;
        
        public bool SetDestinationContinuously => false;

        /// <summary>
        /// Assigned before the action is planned, and reset to null after a finished run.
        /// </summary>
        public IFixableObjectBehaviour FixTarget { get; set; }
        public IProgressReader Reader { get; set; }
        public bool IsHelp { get; set; }
        
        public override bool IsUsable()
        {
            if (FixTarget == null)
            {
                return false;
            }

            if (FixTarget.HasFixed)
            {
                return false;
            }
            
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            IPartner partner = CharacterService.GetPartnerPlayer();

            // Null when the target has no UseHomeResources, and that null is passed on to the
            // context and to the count lookups.
            string[] storages = FixTarget.GameObject.GetComponent<UseHomeResources>()?.GetStoragesLevel();
            _fixContext = new FixContext(FixTarget, partner, storages);

            if (IsHelp)
            {
                fixAnimationPlayer.Play(CancellationToken.None, partner);
                fixAnimationPlayer.StartLoop();
            }

            else
            {
                bool nohome = LevelService.GetCurrentLevelId().Contains("AnLing_House") || FixTarget is ShotTrainTargetBehaviour || FixTarget.GameObject.name == "RainWaterCollector";
                var materials = FixTarget.ItemRequirement;
                bool hasEnoughMaterial = true;
                // Stops at the first material short of its count; for example, needing 3 with 2
                // available makes PrePerform return false.
                foreach (var material in materials)
                {
                    if (InventoryService.GetInventoryItemCount(material.ItemId, storages) < material.Count)
                    {
                        hasEnoughMaterial = false;
                        break;
                    }
                }

                if (!hasEnoughMaterial)
                {
                    Debug.LogError("修理消耗材料失败");
                    return false;
                }
                
                _fixContext.ProvideMaterials();
                    
                
                fixAnimationPlayer.Play(CancellationToken.None, partner);

                // A higher ratio plays the fix timeline faster, and since Perform waits for the
                // timeline to stop, the repair finishes sooner.
                float ratio = partner.GetActionSpeedRate() * CodyService.BuildSpeedScale;
                fixAnimationPlayer.SetSpeed(ratio);
            }
            return base.PrePerform();
        }

        public override SGoap.EActionStatus Perform()
        {
            if (IsHelp)
            {
                // Help ends when the main player has no command or that command has stopped
                // running.
                ICharacterCommand command = CharacterService.GetMainPlayer().CurrentCommand;
                if (command == null || !command.Running)
                {
                    return SGoap.EActionStatus.Success;
                }
                return SGoap.EActionStatus.Running;
            }
            
            if(Reader != null)
            {
                Reader._Progress = fixAnimationPlayer.GetProgress();
            }
            
            if (!fixAnimationPlayer.Playing)
            {
                return SGoap.EActionStatus.Success;
            }

            return SGoap.EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            if (IsHelp)
            {
                fixAnimationPlayer.StopLoop(true);
                // Help mode does not call Fix; it only reports the interaction for "Both".
                EventService.TriggerInteract(InteractService.GetFixInteractId(FixTarget), "Both");
            }
            else
            {
                _fixContext.Fix();

                IPartner partner = CharacterService.GetPartnerPlayer();
                string characterName = partner.GetMemberType().ToString();
                EventService.TriggerInteract(InteractService.GetFixInteractId(FixTarget), characterName);
            }
            
            if(Reader != null)
            {
                Reader._Progress = -1f;
            }
            FixTarget = null;
            Reader = null;
            IsHelp = false;
            Agent.SetGoalTarget("Work", null);
            _fixContext = null;
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            if (IsHelp)
            {
                fixAnimationPlayer.StopLoop(true);
            }
            else
            {
                fixAnimationPlayer.Stop();
                if (Reader != null) { Reader._Progress = -1f; }
                // Only the normal path reserved materials, so only it returns them; help mode
                // keeps its target and reader here.
                _fixContext.ReturnMaterials();

                Agent.SetGoalTarget("Work", null);
                FixTarget = null;
                Reader = null;
            }
            _fixContext = null;
        }
    }
}
