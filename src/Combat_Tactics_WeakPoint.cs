/*
 * Registers for two events and feeds the sibling SkillHandler. Cody hitting a destructible via
 * "Interact" counts "CodyCombatDestructible", and each "CodyHelpAnlingStruggle" event counts
 * "CodyCombatHelpMain".
 */
using UnityEngine;
using Undying;

public class Combat_Tactics_WeakPoint : MonoBehaviour
{
    private void Start()
    {
        Undying.Service.EventService.Register("Interact", OnInteract);
        Undying.Service.EventService.Register("CodyHelpAnlingStruggle", OnCodyHelpAnlingStruggle);
    }

    private void OnDestroy()
    {
        // Both handlers are removed together, matching the pair registered in Start.
        Undying.Service.EventService.UnRegister("Interact", OnInteract);
        Undying.Service.EventService.UnRegister("CodyHelpAnlingStruggle", OnCodyHelpAnlingStruggle);
    }

    private void OnInteract(object[] args)
    {
        string interactId = args[0] as string;
        string interactor = args[1] as string;
        if (interactId == "InteractData_Battle_Destructible" && interactor == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatDestructible");
        }
    }

    private void OnCodyHelpAnlingStruggle(object[] args)
    {
        GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatHelpMain");
    }
}
