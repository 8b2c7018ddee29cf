/*
 * Counts disassembly-platform assists. Each "Assist" event whose first argument equals the
 * disassemble platform id adds one "AssistCraftItemDisassemble" count on this object's
 * SkillHandler.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

/// <summary>
/// 物品分解功能
/// </summary>
public class Craft_ItemDisassemble : MonoBehaviour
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
        if (interactId == "InteractData_Op_Plat_Disassemble")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("AssistCraftItemDisassemble");
        }
    }
}
