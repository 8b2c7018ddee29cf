/*
 * Registers Interact and Study handlers in Start and removes them in OnDestroy. Any listed
 * water-gathering interaction performed by one specific character id advances the same water
 * counter that other components use. Studying the gasoline interaction, with no character check,
 * advances the gasoline study counter.
 */
using System.Collections.Generic;
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_Gather_Gasoline : MonoBehaviour
{
    private void Start()
    {
        EventService.Register("Interact", OnInteract);
        EventService.Register("Study", OnStudy);
    }

    private void OnDestroy()
    {
        EventService.UnRegister("Interact", OnInteract);
        EventService.UnRegister("Study", OnStudy);
    }

    /// <summary>
    /// Exact, case-sensitive ids of the water sources that count toward the water counter.
    /// </summary>
    List<string> interactIds = new List<string>()
    {
        "InteractData_GatherWater_WaterColletor",
        "InteractData_GatherWater_Faucet",
        "InteractData_GatherWater_RiverSide",
        "InteractData_GatherWater_Fountain",
        "InteractData_GatherWater_SeaSide",
        "InteractData_GatherWater_Well",
    };

    private void OnInteract(object[] args)
    {
        var interactId = args[0] as string;
        var characterId = args[1] as string;

        if (interactIds.Contains(interactId) && characterId == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalGatherWater");
        }
    }

    void OnStudy(object[] args)
    {
        string interactId = args[0] as string;
        if (interactId == "InteractData_GatherWater_GetGasoline")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalGatherGasoline");
        }
    }
}
