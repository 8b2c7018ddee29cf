/*
 * Counts "CodyCombatDestructible" on the sibling SkillHandler when an "Interact" event reports
 * Cody hitting a destructible object.
 */
using UnityEngine;
using Undying;

public class Combat_Shooting_Hunt : MonoBehaviour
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
        // Needs at least two args, the interaction id first and the interactor second; non-string
        // values become null and never match.
        string interactId = args[0] as string;
        string interactor = args[1] as string;
        if (interactId == "InteractData_Battle_Destructible" && interactor == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatDestructible");
        }
    }
}
