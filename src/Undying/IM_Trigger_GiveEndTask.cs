/*
 * Runs a delivery mission that finishes a storyline task. Activating it immediately opens the
 * sub-mission and asks the mission's NPC to offer an interaction, which opens the same
 * item-requirement dialog used for farm rent. On success, the task is marked finished and
 * friendship changes via the base class. Unless configured otherwise, the NPC offer and the
 * mission are then switched off before the success event fires.
 */
using Undying.Service;
using UnityEngine;
using Undying.Actor;
using UnityEngine.Events;

namespace Undying
{
    public class IM_Trigger_GiveEndTask : InteractableMission
    {
        /// <summary>
        /// 成功以后是否隐藏type
        /// </summary>
        [SerializeField] bool stopWhenSuccess = true;
        [SerializeField] UnityEvent onMissionSuccess;
        

        public override void ActiveMission()
        {
            base.ActiveMission();
            // Set before ActiveSubMission so the announcement it triggers reaches EnableDelivery.
            NPCAnounceCallBack = EnableDelivery;
            ActiveSubMission();
        }

        public override void SubMissionSuccess()
        {
            base.SubMissionSuccess();
            StorylineService.SetTaskState("",_missionData._taskId, QuestState.Finish);
            // When stopWhenSuccess is false, the sub-mission flag, the NPC offer and the mission
            // all stay as they are; only the task state and the event change.
            if (stopWhenSuccess)
            {
                DisableDelivery(npcController);
                StopMission();
            }
            onMissionSuccess?.Invoke();
        }

        public override void SubMissionFail()
        {
            base.SubMissionFail();
        }

        public override void ActiveSubMission()
        {
            if (!_missionActive)
                return;
            base.ActiveSubMission();
            npcController = NPCSystem.instance.GetNPCController(_missionData._npcId);
            TryAnounceNPC(npcController);
        }

        public override void StopSubMission()
        {
            base.StopSubMission();
        }

        void OpenGiveRent()
        {
            // Looks up the controller again by NPC id rather than relying on the one stored by
            // ActiveSubMission.
            npcController = NPCSystem.instance.GetNPCController(_missionData._npcId);
            npcController.RequestLook(CharacterService.GetMainPlayer().Entity);
            GameUI.Instance.Dialog.Show("Dialog_ItemRequirement").SendData(ItemRequirementType.FarmRent,_missionData);
        }

        public override void OnAction()
        {
            OpenGiveRent();
        }

        void EnableDelivery(NPCController con)
        {
            if (con)
            {
                // Only NPCControllerNormalAI controllers receive the mission; others are ignored.
                if (con is NPCControllerNormalAI conAI)
                {
                    conAI.InteractableMission = this;
                    conAI.SetInteractableMissionActive(true);
                }
            }
        }

        void DisableDelivery(NPCController con)
        {
            if (con == null)
                return;
            if (con is NPCControllerNormalAI conAI)
            {
                conAI.SetInteractableMissionActive(false);
            }
        }

    }
}
