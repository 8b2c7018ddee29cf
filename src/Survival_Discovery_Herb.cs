/*
 * Feeds three unlock counters from three events: gathering done by Cody, Cody finding a hidden
 * item, and a reading game with the partner. Each handler checks string arguments and, on a match,
 * adds one count on the SkillHandler of this GameObject. Start registers all three handlers and
 * OnDestroy removes the same three.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Survival_Discovery_Herb : MonoBehaviour
{
    private void Start()
    {
        Service.EventService.Register("Interact", OnInteract);
        Service.EventService.Register("CodyFound", OnCodyFound);
        Service.EventService.Register("PlayWithPartner", OnPlayWithPartner);
    }

    private void OnDestroy()
    {
        Service.EventService.UnRegister("Interact", OnInteract);
        Service.EventService.UnRegister("CodyFound", OnCodyFound);
        Service.EventService.UnRegister("PlayWithPartner", OnPlayWithPartner);
    }

    private void OnInteract(object[] args)
    {
        string interactId = args[0] as string;
        // Interact events carry the interactor in args[1]; both values must match, so a collect by
        // anyone else than "Cody" records nothing.
        string interactorId = args[1] as string;
        if (interactId == "InteractData_Collect"
            && interactorId == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalGatherPlants");
        }
    }

    private void OnCodyFound(object[] args)
    {
        string foundTypeStr = args[0] as string;
        // Only the "HideItem" find type counts. Any other type, or a non-string argument that
        // becomes null, records nothing.
        if (foundTypeStr == "HideItem")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalDiscoverySearch");
        }
    }
    
    private void OnPlayWithPartner(object[] args)
    {
        string partnerGame = args[0] as string;
        // Only the "SofaGame_Read" game adds a count to "SofaPlayTimes_Read".
        if (partnerGame == "SofaGame_Read")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("SofaPlayTimes_Read");
        }
    }
}
