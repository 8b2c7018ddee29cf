/*
 * Counts obstacles that Cody opens or unlocks. Each "Interact" event is matched against a list of
 * interaction ids and against the interactor, and a match adds one "CodySurvivalDiscoveryUnlock"
 * count on this object's SkillHandler. Start registers the handler and OnDestroy removes it.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying;
using Service = Undying.Service;

/// <summary>
/// 搜索穿越障碍物
/// </summary>
public class Survival_Discovery_Search : MonoBehaviour
{
    private void Start()
    {
        Service.EventService.Register("Interact", OnInteract);
    }

    private void OnDestroy()
    {
        Service.EventService.UnRegister("Interact", OnInteract);
    }

    /// <summary>
    /// Holds 10 ids: 2 forced openings and 8 unlock actions. Any id added here counts toward the
    /// same unlock counter.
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
        "InteractData_Unlock_LockedDrawer"
    };

    private void OnInteract(object[] args)
    {
        string interactId = args[0] as string;
        // args[1] names who performed the interaction.
        string interactorId = args[1] as string;
        // Both conditions are required: an unlock done by any interactor other than "Cody" records
        // nothing, and so does a null or unlisted id.
        if (interactIds.Contains(interactId) && interactorId == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalDiscoveryUnlock");
        }
    }
}
