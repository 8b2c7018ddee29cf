/*
 * Listens to the global Study and Interact events while the component exists and advances skill
 * unlock counters on the SkillHandler of the same GameObject. Studying any listed interaction
 * advances one study counter. An Interact event advances a second counter only for one interaction
 * id performed by one specific character id. Handlers are registered in Start and removed in
 * OnDestroy, so they do not outlive the object.
 */
using System.Collections.Generic;
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_Discovery_Unlock : MonoBehaviour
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

    /// <summary>
    /// Interaction ids whose study counts; Contains compares exact, case-sensitive strings.
    /// </summary>
    List<string> interactIds = new List<string>()
    {
        "InteractData_Open_HardLidTrashbin",
        "InteractData_Open_JammedDoor",
        "InteractData_Unlock_LockedSuitcase",
        "InteractData_Unlock_LockedDoor",
        "InteractData_Unlock_RvLockedDoor",
        "InteractData_Unlock_LockedStorageBox",
        "InteractData_Unlock_LockedToolKit",
        "InteractData_Unlock_LockedFireHoseBox",
        "InteractData_Unlock_LockedCabinet",
        "InteractData_Unlock_LockedDrawer",
    };

    /// <summary>
    /// args[0] should be the interaction id; a value that is not a string becomes null through "as"
    /// and matches nothing.
    /// </summary>
    private void OnStudy(object[] args)
    {
        string interactId = args[0] as string;
        if (interactIds.Contains(interactId))
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalDiscoveryUnlock");
        }
    }

    /// <summary>
    /// Expects at least two arguments: the interaction id first, then the character id.
    /// </summary>
    private void OnInteract(object[] args)
    {
        var interactId = args[0] as string;
        var characterId = args[1] as string;

        if (interactId == "InteractData_Open_StoragePoint" && characterId == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalDiscoveryOpen");
        }
    }
}
