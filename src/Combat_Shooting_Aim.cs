/*
 * Adds one to the "CodyCombatHelpMain" unlock counter for every "CodyHelpAnlingStruggle" event,
 * ignoring its arguments, while registered between Start and OnDestroy.
 */
using UnityEngine;
using Undying;

public class Combat_Shooting_Aim : MonoBehaviour
{
    private void Start()
    {
        Undying.Service.EventService.Register("CodyHelpAnlingStruggle", OnCodyHelpAnlingStruggle);
    }

    private void OnDestroy()
    {
        Undying.Service.EventService.UnRegister("CodyHelpAnlingStruggle", OnCodyHelpAnlingStruggle);
    }

    private void OnCodyHelpAnlingStruggle(object[] args)
    {
        GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatHelpMain");
    }
}
