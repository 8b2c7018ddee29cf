/*
 * Runs the character's dying state: on enter it shows the dying controller, plays the dying
 * animation and informs the UI. After 2 s it triggers one bubble talk, chosen by whether the
 * shared inventory can provide a medicine item. BeginRecover starts the revive animation. 3.667 s
 * later the state sends itself ExitState, which returns it to Normal.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class State_Dying : AnlingStateBase
    {
        public override int OnActionTrans(Animator animator, AnimatorStateInfo stateInfo, int input)
        {
            switch ((CharacterAnimCmd)input)
            {
                case CharacterAnimCmd.ExitState:
                    changeState("Normal");
                    return 1;
            }
            // Any command other than ExitState is left to AnlingStateBase.
            return base.OnActionTrans(animator, stateInfo, input);
        }

        bool _rescued;
        bool _recovering;
        float _recoverTimer;
        bool _bubbleTriggered;
        float _bubbleTimer;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            user.DyingController.gameObject.SetActive(true);
            user.AnimatorProxy.CrossFade("mom_normal_dying", 0.1f);
            UIService.ShowEnterDyingInform(user.GetMemberType());
            _recovering = false;
            _recoverTimer = 0f;
            // The bubble flags are reset only here, so the bubble plays at most once per entry
            // into the state.
            _bubbleTriggered = false;
            _bubbleTimer = 0f;
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);
            if (_recovering)
            {
                // Adds Time.fixedDeltaTime on each update; at 3.667 s ExitState is sent, and
                // OnActionTrans turns it into Normal.
                _recoverTimer += Time.fixedDeltaTime;
                if (_recoverTimer >= 3.667f)
                {
                    user.CallStateTrans((int)CharacterAnimCmd.ExitState);
                    return;
                }
            }
            else if (!_bubbleTriggered)
            {
                _bubbleTimer += Time.fixedDeltaTime;
                if (_bubbleTimer >= 2f)
                {
                    // A count above zero picks the can-save line; otherwise the can't-save line is
                    // used.
                    string key = InventoryService.CommonInventory.GetCanProvideCount("Item_Medicine_External_T01") > 0 ? "CanSaveLife_Cody" : "CantSaveLife_Cody";
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CodyDying, key);
                    _bubbleTriggered = true;
                }
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            _recovering = false;
            _recoverTimer = 0f;
        }

        /// <summary>
        /// Called from outside the state; it hides the dying controller and restarts the recovery
        /// timer from zero.
        /// </summary>
        public void BeginRecover()
        {
            _recovering = true;
            _recoverTimer = 0f;
            user.AnimatorProxy.CrossFade("mom_normal_revive", 0.1f);
            user.DyingController.gameObject.SetActive(false);
            UIService.ShowExitDyingInform(user.GetMemberType());
        }
    }
}
