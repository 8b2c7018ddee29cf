/*
 * Listens to Interact and Study from Start until OnDestroy. Getting gasoline, when performed by
 * one specific character id, advances one counter. Studying the car-dismantling interaction
 * advances a separate study counter, and the character is not checked.
 */
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_Gather_Car : MonoBehaviour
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

    private void OnInteract(object[] args)
    {
        var interactId = args[0] as string;
        var characterId = args[1] as string;

        if (interactId == "InteractData_GatherWater_GetGasoline" && characterId == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalGatherGasoline");
        }
    }

    void OnStudy(object[] args)
    {
        string interactId = args[0] as string;
        if (interactId == "InteractData_DismantleCar")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalGatherCar");
        }
    }
}
