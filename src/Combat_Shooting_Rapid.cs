/*
 * Listens to "Interact" events and adds one to "CodyCombatKOEnemy" whenever Cody kicks out either
 * an enemy or an NPC.
 */
using UnityEngine;
using Undying;

public class Combat_Shooting_Rapid : MonoBehaviour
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
        string interactId = args[0] as string;
        string interactor = args[1] as string;
        // Either kick-out id qualifies, but only when the interactor string is exactly "Cody";
        // kick-outs by anyone else are ignored.
        if (interactId == "InteractData_Battle_KickOut_Enemy" || interactId == "InteractData_Battle_KickOut_Npc")
        {
            if (interactor == "Cody")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatKOEnemy");
            }
        }
    }
}
