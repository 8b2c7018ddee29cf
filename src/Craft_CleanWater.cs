/*
 * Counts "AssistCraftCleanWater" whenever an "Assist" event's first argument is
 * InteractData_Op_Plat_Food_CleanWater; other interaction ids are ignored.
 */
using UnityEngine;
using Undying;

public class Craft_CleanWater : MonoBehaviour
{
    private void Start()
    {
        Undying.Service.EventService.Register("Assist", OnAssist);
    }

    private void OnDestroy()
    {
        Undying.Service.EventService.UnRegister("Assist", OnAssist);
    }

    private void OnAssist(object[] args)
    {
        if (args[0] as string == "InteractData_Op_Plat_Food_CleanWater")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("AssistCraftCleanWater");
        }
    }
}
