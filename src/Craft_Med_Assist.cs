/*
 * Counts study at the medicine platform. Each matching "Study" event adds one "StudyCraftMed"
 * count on this object's SkillHandler.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_Med_Assist : MonoBehaviour
{
    private void Start()
    {
        Service.EventService.Register("Study", OnStudy);
    }

    private void OnDestroy()
    {
        Service.EventService.UnRegister("Study", OnStudy);
    }

    private void OnStudy(object[] args)
    {
        // A non-string first argument becomes null and never matches the platform id.
        string interactId = args[0] as string;
        if (interactId == "InteractData_Op_Plat_Med")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudyCraftMed");
        }
    }
}
