/*
 * Counts battle interactions by Cody toward a skill unlock. While the component is alive, each
 * "Interact" event counts when its id is in interactIds and its interactor is "Cody". Each match
 * adds one to the "CodyAttackAnything" counter on the SkillHandler of the same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying;

public class Combat_Ammo_Equip : MonoBehaviour
{
    private void Start()
    {
        Undying.Service.EventService.Register("Interact", OnInteract);
    }

    private void OnDestroy()
    {
        Undying.Service.EventService.UnRegister("Interact", OnInteract);
    }

    private void OnInteract(object[] args)
    {
        // args must hold at least two entries, the interaction id first and the interactor second.
        // A non-string entry becomes null through as and never matches.
        string interactId = args[0] as string;
        string interactor = args[1] as string;
        if (interactIds.Contains(interactId) && interactor == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodyAttackAnything");
        }
    }

    /// <summary>
    /// Fifteen interaction ids that count. Matching is an exact, case-sensitive string comparison
    /// through List.Contains.
    /// </summary>
    private List<string> interactIds = new List<string>
    {
        "InteractData_Battle_Attack_Enemy",
        "InteractData_Battle_Attack_Npc",
        "InteractData_Battle_Attack_Tree",
        "InteractData_Battle_Attack_LockedSuitcase",
        "InteractData_Battle_Attack_LockedDoor",
        "InteractData_Battle_Attack_HardLidTrashbin",
        "InteractData_Battle_Attack_Obstacle",
        "InteractData_Battle_HelpPartner",
        "InteractData_Battle_HelpMain",
        "InteractData_Battle_KickOut_Enemy",
        "InteractData_Battle_KickOut_Npc",
        "InteractData_Battle_Kill_Enemy",
        "InteractData_Battle_Kill_Npc",
        "InteractData_Battle_Kill_Animal",
        "InteractData_Battle_Destructible"
    };
}
