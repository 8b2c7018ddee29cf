/*
 * Counts "StudyCraftCleanWater" whenever a "Study" event's first argument is
 * InteractData_Op_Plat_Food_CleanWater; other ids add nothing to the counter.
 */
using UnityEngine;
using Undying;

public class Craft_CleanWater_Assist : MonoBehaviour
{
    private void Start()
    {
        Undying.Service.EventService.Register("Study", OnStudy);
    }

    private void OnDestroy()
    {
        Undying.Service.EventService.UnRegister("Study", OnStudy);
    }

    private void OnStudy(object[] args)
    {
        if (args[0] as string == "InteractData_Op_Plat_Food_CleanWater")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudyCraftCleanWater");
        }
    }
}
