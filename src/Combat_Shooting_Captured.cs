/*
 * Checks each "Interact" event against two unlock counters. Cody killing an animal counts
 * "CodyCombatKillAnimal", and Anling killing an enemy or NPC counts "AnlingCombatKillEnemy".
 */
using UnityEngine;
using Undying;
using Undying.GameCharacter;

public class Combat_Shooting_Captured : MonoBehaviour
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
        if (interactId == "InteractData_Battle_Kill_Animal" && interactor == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatKillAnimal");
        }
        // This check runs independently of the first. It needs the interactor "Anling" and Cody
        // present in the current level; otherwise the kill is ignored.
        if (interactId == "InteractData_Battle_Kill_Enemy" || interactId == "InteractData_Battle_Kill_Npc")
        {
            if (interactor == "Anling" && CodyService.CheckCodyInCurrentLevel())
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("AnlingCombatKillEnemy");
            }
        }
    }
}
