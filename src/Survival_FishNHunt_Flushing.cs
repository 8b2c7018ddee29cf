/*
 * Listens to Interact from Start until OnDestroy. Any of the listed water-gathering interactions
 * performed by one specific character id advances a single counter.
 */
using System.Collections.Generic;
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_FishNHunt_Flushing : MonoBehaviour
{
    private void Start()
    {
        EventService.Register("Interact", OnInteract);
    }

    private void OnDestroy()
    {
        EventService.UnRegister("Interact", OnInteract);
    }

    /// <summary>
    /// The water sources that count; Contains uses exact string matches, so a new source must be
    /// added here to count.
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
}
