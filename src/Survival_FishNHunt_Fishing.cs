/*
 * Listens to Interact from Start until OnDestroy. For one specific character id, putting bait in a
 * fish net and harvesting a fish net advance two separate counters. The two checks are
 * independent, but a single interaction id can match at most one of them.
 */
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_FishNHunt_Fishing : MonoBehaviour
{
    private void Start()
    {
        EventService.Register("Interact", OnInteract);
    }

    private void OnDestroy()
    {
        EventService.UnRegister("Interact", OnInteract);
    }

    private void OnInteract(object[] args)
    {
        var interactId = args[0] as string;
        var characterId = args[1] as string;

        if (interactId == "InteractData_Put_FishNet_Bait" && characterId == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalFishNHuntBait");
        }

        if (interactId == "InteractData_Harvest_FishNet" && characterId == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalFishNHuntHarvest");
        }
    }
}
