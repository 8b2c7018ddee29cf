/*
 * Implements a GOAP action serving the partner player's current cat-bowl command, usable while
 * that command exists and is not completed. PrePerform captures the command, and Perform succeeds
 * at once, so the action finishes on arrival at the anchor. PostPerform marks the command
 * complete, while OnFailed aborts it and stops the animation; CanAbort lets an externally aborted
 * command end the action.
 */
using UnityEngine;
using SGoap;
using Undying;
using Undying.Service;

namespace Undying
{
    public class CatBowlAction : AIBasicAction,IPerformingAction
    {
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                // The anchor is the command's target object with this object's forward; without a
                // cat-bowl command it falls back to the current position.
                var catBowlCommand = CharacterService.GetPartnerPlayer().CurrentCommand as CatBowlCommand;
                if (catBowlCommand != null)
                {
                    return (catBowlCommand.TargetGameObject.transform.position, transform.forward,
                        ArriveDistance);
                }
                else
                {
                    return (transform.position, transform.forward,
                        ArriveDistance);
                }
            }
        }

        public float MoveSpeed => 3f;

        public bool SetDestinationContinuously => false;

        [SerializeField]
        private AnimationPlayer animationPlayer;

        private CatBowlCommand _catBowlCommand;
        
        public override bool IsUsable()
        {
            var command = CharacterService.GetPartnerPlayer();
            if (command == null)
                return false;
            var catBowlCommand = command.CurrentCommand as CatBowlCommand;
            if (catBowlCommand == null || catBowlCommand.Completed)
                return false;
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var catBowlCommand = CharacterService.GetPartnerPlayer().CurrentCommand as CatBowlCommand;
            if (catBowlCommand == null)
            {
                return false;
            }
            _catBowlCommand = catBowlCommand;
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            return EActionStatus.Success;
        }

        public override bool CanAbort()
        {
            // Aborting is allowed only while running and after the captured command has been
            // aborted; the command is held only between PrePerform and PostPerform or OnFailed.
            return Running && _catBowlCommand.Aborted;
        }
        
        public override bool PostPerform()
        {
            if (_catBowlCommand.Running)
                _catBowlCommand.SetComplete();
            _catBowlCommand = null;
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            if (_catBowlCommand.Running)
                _catBowlCommand.SetAborted();
            
            animationPlayer.Stop();
            _catBowlCommand = null;
        }
    }
}
