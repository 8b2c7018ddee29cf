/*
 * Counts assists on facility repair and upgrade jobs. On each "Assist" event it looks up the first
 * argument in interactIds, and on a match it adds one "AssistCraftFacilityRepair" count on the
 * SkillHandler of this GameObject. Start registers the handler and OnDestroy removes it.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_FacilityRepair : MonoBehaviour
{
    private void Start()
    {
        Service.EventService.Register("Assist", OnAssist);
    }

    private void OnDestroy()
    {
        Service.EventService.UnRegister("Assist", OnAssist);
    }

    /// <summary>
    /// Holds 23 ids: 18 repair targets followed by 5 platform upgrades. Both groups feed the same
    /// counter, so adding an id here makes that interaction count toward this skill.
    /// </summary>
    List<string> interactIds = new List<string>()
    {
        "InteractData_Repair_Plat_Disassemble",
        "InteractData_Repair_Plat_Tool",
        "InteractData_Repair_Plat_Food",
        "InteractData_Repair_Plat_Med",
        "InteractData_Repair_FrontDoor",
        "InteractData_Repair_BackDoor",
        "InteractData_Repair_Window",
        "InteractData_Repair_WaterCollector",
        "InteractData_Repair_BackYardTarget",
        "InteractData_Repair_RvGunTarget",
        "InteractData_Repair_RvMeleeTarget",
        "InteractData_Repair_Faucet",
        "InteractData_Repair_Bridge",
        "InteractData_Repair_TrestleBridge",
        "InteractData_Repair_BrokenRamp",
        "InteractData_Repair_Well",
        "InteractData_Repair_BrokenNet",
        "InteractData_Repair_PowerController",

        "InteractData_Upgrade_Plat_Disassemble",
        "InteractData_Upgrade_Plat_Tool",
        "InteractData_Upgrade_Plat_Food",
        "InteractData_Upgrade_Plat_Med",
        "InteractData_Upgrade_Plat_StorageBox",
    };

    private void OnAssist(object[] args)
    {
        // The as-cast yields null for a non-string argument, and null is not in the list.
        string interactId = args[0] as string;
        if (interactIds.Contains(interactId))
        {
            // Each matching event adds exactly one count, whatever the interaction.
            GetComponent<SkillHandler>().RecordUnlockCounter("AssistCraftFacilityRepair");
        }
    }
}
