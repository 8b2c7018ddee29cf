/*
 * Adds one to "CodyCombatTrapTriggered" for each "TrapTriggered" event, whatever its arguments,
 * while the component is registered between Start and OnDestroy.
 */
using UnityEngine;
using Undying;

public class Combat_Pressure_Shout : MonoBehaviour
{
    private void Start()
    {
        Undying.Service.EventService.Register("TrapTriggered", OnTrapTriggered);
    }

    private void OnDestroy()
    {
        Undying.Service.EventService.UnRegister("TrapTriggered", OnTrapTriggered);
    }

    private void OnTrapTriggered(object[] args)
    {
        GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatTrapTriggered");
    }
}
