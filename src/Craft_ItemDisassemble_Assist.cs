/*
 * Counts study at the disassembly platform. Each "Study" event whose first argument equals the
 * disassemble platform id adds one "StudyCraftItemDisassemble" count on this object's
 * SkillHandler.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_ItemDisassemble_Assist : MonoBehaviour
{
    void Start()
    {
        Service.EventService.Register("Study", OnStudy);
    }

    private void OnDestroy()
    {
        Service.EventService.UnRegister("Study", OnStudy);
    }

    private void OnStudy(object[] args)
    {
        // A non-string argument becomes null and never matches.
        string interactId = args[0] as string;
        if (interactId == "InteractData_Op_Plat_Disassemble")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudyCraftItemDisassemble");
        }
    }
}
