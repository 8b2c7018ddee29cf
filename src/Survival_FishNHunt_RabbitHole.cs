/*
 * Subscribes to PlayWithPartner and Interact from Start until OnDestroy, and each handler advances
 * a different counter on the SkillHandler of the same object. A partner play advances its counter
 * only when the result string in args[0] is the story variant.
 */
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_FishNHunt_RabbitHole : MonoBehaviour
{
    private void Start()
    {
        EventService.Register("PlayWithPartner", OnPlayWithPartner);
        EventService.Register("Interact", OnInteract);
    }

    private void OnDestroy()
    {
        EventService.UnRegister("PlayWithPartner", OnPlayWithPartner);
        EventService.UnRegister("Interact", OnInteract);
    }

    void OnPlayWithPartner(object[] args)
    {
        string result = args[0] as string;
        if (result == "SofaGame_Story")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("SofaPlayTimes_Story");
        }
    }

    void OnInteract(object[] args)
    {
        var interactId = args[0] as string;
        var characterId = args[1] as string;

        // Either animal's peel interaction counts, but only when args[1] is one specific character
        // id; both advance the same shared counter.
        if (interactId == "InteractData_Peel_Rabbit" || interactId == "InteractData_Peel_Crow")
        {
            if (characterId == "Cody")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalFishNHuntPeeling");
            }
        }
    }
}
