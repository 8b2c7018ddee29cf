/*
 * Listens to Study from Start until OnDestroy. Studying any listed water source advances one study
 * counter.
 */
using System.Collections.Generic;
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_Gather_Water : MonoBehaviour
{
    private void Start()
    {
        EventService.Register("Study", OnStudy);
    }

    private void OnDestroy()
    {
        EventService.UnRegister("Study", OnStudy);
    }

    /// <summary>
    /// Exact ids of the water sources; Contains compares whole strings, so an unlisted source does
    /// not count.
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

    private void OnStudy(object[] args)
    {
        string interactId = args[0] as string;
        if (interactIds.Contains(interactId))
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalGatherWater");
        }
    }
}
