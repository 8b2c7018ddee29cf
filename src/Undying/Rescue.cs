/*
 * Action in which an NPC plays a rescue animation on the main player. At start it caches the NPC
 * controller and, when the main player is a rescue target that needs rescuing, opens a
 * RescueContext. Updates play the animation once and succeed when it passes 0.95 normalized time.
 * OnEnd then completes the context after success, or cancels it after any other ending.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine.Playables;
using UnityAtomsCustom;
using Undying.GameSystem;
using Undying.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using Undying.Service;

namespace Undying
{
    [System.Serializable]
    public class Rescue : Action
    {
        private IRescueTarget _rescueTarget;
        private NPCController _npcController;
        private bool _played;
        private PlayableDirector _rescueAnimationPlayerDirector;
        private bool _rescueSuccess = false;
        /// <summary>
        /// Null when no rescue was needed at start; OnEnd then has nothing to complete or cancel.
        /// </summary>
        private RescueContext _rescueContext;
        public override void OnStart()
        {
            this._npcController = this.GetComponent<NPCController>();
            this._rescueTarget = CharacterService.GetMainPlayer() as IRescueTarget;
            this._rescueContext = (_rescueTarget != null && _rescueTarget.NeedBeRescued)
                ? new RescueContext(_rescueTarget, _npcController)
                : null;
            this._played = false;
            this._rescueSuccess = false;
            base.OnStart();
        }
        public override TaskStatus OnUpdate()
        {
            // Rechecked every tick. If the player stops needing rescue partway through the
            // animation, the task fails and OnEnd cancels the context.
            if (this._rescueTarget == null || !this._rescueTarget.NeedBeRescued)
            {
                return TaskStatus.Failure;
            }
            if (!_played)
            {
                _played = true;
                this._npcController.AnimatorProxy.Play("rescue", 0.1f);
            }

            // Until the proxy's normalized time passes 0.95 the task keeps running; once it
            // passes, the success flag is set for OnEnd.
            if (this._npcController.AnimatorProxy.GetAnimationNormalizedTime() > 0.95f)
            {
                _rescueSuccess = true;
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            if (this._rescueContext != null)
            {
                if (this._rescueSuccess)
                {
                    this._rescueContext.Complete();
                }
                else
                {
                    this._rescueContext.Cancel();
                }
            }
            this._rescueContext = null;
            base.OnEnd();
        }
    }
}
