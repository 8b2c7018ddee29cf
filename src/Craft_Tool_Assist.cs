/*
 * Counts tool-crafting study. Each "Study" event whose first argument is the tool or bullet
 * platform id adds one "StudyCraftTool" count on this object's SkillHandler.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_Tool_Assist : MonoBehaviour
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
        // A non-string argument becomes null and matches neither id.
        string interactId = args[0] as string;
        if (interactId == "InteractData_Op_Plat_Tool"
            || interactId == "InteractData_Op_Plat_Bullet")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudyCraftTool");
        }
    }
}
