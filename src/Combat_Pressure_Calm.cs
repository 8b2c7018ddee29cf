/*
 * Feeds two unlock counters on the sibling SkillHandler. It adds one per "Interact" event in which
 * "Cody" kicks out an NPC, and one per OnPerHalfHour call made while Cody is sneaking.
 */
using UnityEngine;
using Undying;
using Undying.GameCharacter;

public class Combat_Pressure_Calm : MonoBehaviour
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
        if (interactId == "InteractData_Battle_KickOut_Npc" && interactor == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatKONpc");
        }
    }

    /// <summary>
    /// Not registered here: it counts only when outside code calls it, adding one per call.
    /// </summary>
    public void OnPerHalfHour()
    {
        if (CodyService.CheckCodySneaking())
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatSneakHours");
        }
    }
}
