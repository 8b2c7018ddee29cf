/*
 * Feeds three unlock counters on the sibling SkillHandler. Cody's kick-outs of enemies or NPCs
 * count "CodyCombatKOEnemy", Cody attacking a tree counts "CodyCombatAttackTree", and
 * OnPerHalfHour counts sneaking time.
 */
using UnityEngine;
using Undying;
using Undying.GameCharacter;

public class Combat_Tactics_SneakAttack : MonoBehaviour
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
        if (interactId == "InteractData_Battle_KickOut_Enemy" || interactId == "InteractData_Battle_KickOut_Npc")
        {
            if (interactor == "Cody")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatKOEnemy");
            }
        }
        // Checked independently of the kick-out test above, so one event can match at most one of
        // the two.
        if (interactId == "InteractData_Battle_Attack_Tree" && interactor == "Cody")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatAttackTree");
        }
    }

    /// <summary>
    /// Called from outside; each call made while Cody is sneaking adds one to
    /// "CodyCombatSneakHours".
    /// </summary>
    public void OnPerHalfHour()
    {
        if (CodyService.CheckCodySneaking())
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatSneakHours");
        }
    }
}
