/*
 * Counts medicine-platform assists. Each matching "Assist" event adds one "AssistCraftMed" count
 * on this object's SkillHandler.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_Med : MonoBehaviour
{
    void Start()
    {
        Service.EventService.Register("Assist", OnAssist);
    }

    private void OnDestroy()
    {
        Service.EventService.UnRegister("Assist", OnAssist);
    }

    private void OnAssist(object[] args)
    {
        // A non-string argument becomes null and never matches.
        string interactId = args[0] as string;
        if (interactId == "InteractData_Op_Plat_Med")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("AssistCraftMed");
        }
    }
}
