/*
 * Adds one to the "CodyCombatAttackTarget" unlock counter for each "CodyAttackTrainTarget" event,
 * ignoring its arguments, while registered between Start and OnDestroy.
 */
using UnityEngine;
using Undying;

public class Combat_Shooting_Destroy : MonoBehaviour
{
    private void Start()
    {
        Undying.Service.EventService.Register("CodyAttackTrainTarget", OnCodyAttackTrainTarget);
    }

    private void OnDestroy()
    {
        Undying.Service.EventService.UnRegister("CodyAttackTrainTarget", OnCodyAttackTrainTarget);
    }

    private void OnCodyAttackTrainTarget(object[] args)
    {
        GetComponent<SkillHandler>().RecordUnlockCounter("CodyCombatAttackTarget");
    }
}
