/*
 * Runs a farm-rent mission on an NPC. Activating the mission hooks every plant under the farm
 * land, so any harvest opens a sub-mission that asks the mission's NPC to offer a rent
 * interaction. Interacting opens the item-requirement dialog for farm rent. Success or failure
 * adjusts friendship through the base class and then stops both the sub-mission and the mission.
 * When state is saved, the base calls LeaveSceneCallBack: a pending payment fails, and a mission
 * activated in this session re-arms itself.
 */
using Undying.Actor;
using Undying.Service;
using UnityEngine;
using UnityEngine.Events;

namespace Undying
{
    public class IM_FarmRentTrigger : InteractableMission
    {
        [SerializeField] GameObject farmLand;
        PlantPlatformBehaviour[] allPlants;
        /// <summary>
        /// Set by ActiveMission and never cleared here, so once set, LeaveSceneFail always
        /// reactivates the mission.
        /// </summary>
        bool _firstTimeActive;


        /// <summary>
        /// Plant pick callback; harvests that arrive while the mission is inactive are ignored.
        /// </summary>
        void AnyHarvestHappen()
        {
            if (_missionActive)
                ActiveSubMission();
        }

        void OpenGiveRent()
        {
            // Turns the NPC toward the player before the dialog opens; npcController is the one
            // fetched by ActiveSubMission.
            npcController.RequestLook(CharacterService.GetMainPlayer().Entity);
            GameUI.Instance.Dialog.Show("Dialog_ItemRequirement").SendData(ItemRequirementType.FarmRent,_missionData);
        }

        public override void ActiveMission()
        {
            base.ActiveMission();
            LeaveSceneCallBack = LeaveSceneFail;
            allPlants = farmLand.transform.GetComponentsInChildren<PlantPlatformBehaviour>();
            for (int i = 0; i < allPlants.Length; i++)
            {
                allPlants[i].SetPickCallback(AnyHarvestHappen);
            }
            // TryAnounceNPC invokes this only while the sub-mission is active, so the NPC offers
            // payment only after a harvest.
            NPCAnounceCallBack = ReadyToPayrent;
            _firstTimeActive = true;
        }

        public override void SubMissionSuccess()
        {
            base.SubMissionSuccess();
            Debug.Log("[FarmRent] Pay Rent Success");
            StopSubMission();
        }

        public override void SubMissionFail()
        {
            base.SubMissionFail();
            Debug.Log("[FarmRent] Pay rent Fail");
            StopSubMission();
        }

        public override void ActiveSubMission()
        {
            // Later harvests re-run this while the sub-mission is already active, refetching the
            // controller and announcing again.
            if (!_missionActive)
                return;
            base.ActiveSubMission();
            Debug.Log("[IM] Now you can give the rent");
            npcController = NPCSystem.instance.GetNPCController(_missionData._npcId);
            TryAnounceNPC(npcController);
        }

        public override void StopSubMission()
        {
            // Ending the sub-mission also ends the whole mission, and StopMission clears
            // NPCAnounceCallBack, so only a new ActiveMission can arm the rent again.
            base.StopSubMission();
            DisablePayrent(npcController);
            StopMission();
        }

        void LeaveSceneFail()
        {
            // SubMissionFail cascades into StopSubMission and StopMission before the reactivation
            // below.
            if (_subMissionActive)
                SubMissionFail();
            if (!_firstTimeActive)
                return;
            ActiveMission();
        }

        public override void OnAction()
        {
            OpenGiveRent();
        }

        void ReadyToPayrent(NPCController con)
        {
            if (con)
            {
                // Only NPCControllerNormalAI controllers take part; any other controller is
                // skipped without error.
                if (con is NPCControllerNormalAI conAI)
                {
                    conAI.InteractableMission = this;
                    conAI.SetInteractableMissionActive(true);
                }
            }
        }

        void DisablePayrent(NPCController con)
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
