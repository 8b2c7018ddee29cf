/*
 * Counts three kinds of activity on the sibling SkillHandler. "Interact" events where Cody kills
 * an animal or attacks an enemy or NPC feed two combat counters. "PlayWithPartner" events for
 * SofaGame_Instrument feed "SofaPlayTimes_Instrument".
 */
using UnityEngine;
using Undying;

public class Combat_Tactics_ShadowAttack : MonoBehaviour
{
    private void Start()
    {
        Undying.Service.EventService.Register("Interact", OnInteract);
        Undying.Service.EventService.Register("PlayWithPartner", OnPlayWithPartner);
    }

    private void OnDestroy()
    {
        Undying.Service.EventService.UnRegister("Interact", OnInteract);
        Undying.Service.EventService.UnRegister("PlayWithPartner", OnPlayWithPartner);
    }

    private void OnInteract(object[] args)
    {
        string interactId = args[0] as string;
        string interactor = args[1] as string;
        if (interactId == "InteractData_Battle_Kill_Animal" && interactor == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatKillAnimal");
        }
        // Attacking an enemy and attacking an NPC count toward the same counter; the interactor
        // must be "Cody".
        if (interactId == "InteractData_Battle_Attack_Enemy" || interactId == "InteractData_Battle_Attack_Npc")
        {
            if (interactor == "Cody")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatAttackEnemy");
            }
        }
    }

    private void OnPlayWithPartner(object[] args)
    {
        // args[0] must be exactly "SofaGame_Instrument"; other partner activities add nothing.
        if (args[0] as string == "SofaGame_Instrument")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("SofaPlayTimes_Instrument");
        }
    }
}
