/*
 * Registers Study and Interact handlers in Start and removes them in OnDestroy. Studying any of
 * three harvest interactions advances the study counter on the SkillHandler of the same
 * GameObject.
 */
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_Farming_Harvest : MonoBehaviour
{
    private void Start()
    {
        EventService.Register("Study", OnStudy);
        EventService.Register("Interact", OnInteract);
    }

    private void OnDestroy()
    {
        EventService.UnRegister("Study", OnStudy);
        EventService.UnRegister("Interact", OnInteract);
    }

    private void OnStudy(object[] args)
    {
        string interactId = args[0] as string;
        if (interactId == "InteractData_Harvest_PotatoField" || interactId == "InteractData_Harvest_Flowerpot" || interactId == "InteractData_Harvest_HerbPlanter")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalFarmingHarvest");
        }
    }

    /// <summary>
    /// Reads the interaction id from args[0] and the character id from args[1]. It counts only the
    /// collect interaction, and only when one specific character id performs it.
    /// </summary>
    private void OnInteract(object[] args)
    {
        var interactId = args[0] as string;
        var characterId = args[1] as string;

        if (interactId == "InteractData_Collect" && characterId == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalGatherPlants");
        }
    }
}
