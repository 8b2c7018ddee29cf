/*
 * Counts tool-crafting assists. Each "Assist" event whose first argument is the tool platform id
 * or the bullet platform id adds one "AssistCraftTool" count on this object's SkillHandler.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

/// <summary>
/// 木工操作台制作工具
/// </summary>
public class Craft_Tool : MonoBehaviour
{
    private void Start()
    {
        Service.EventService.Register("Assist", OnAssist);
    }

    private void OnDestroy()
    {
        Service.EventService.UnRegister("Assist", OnAssist);
    }

    private void OnAssist(object[] args)
    {
        // A non-string argument becomes null and matches neither id.
        string interactId = args[0] as string;
        if (interactId == "InteractData_Op_Plat_Tool"
            || interactId == "InteractData_Op_Plat_Bullet")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("AssistCraftTool");
        }
    }
}
