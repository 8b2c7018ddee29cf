/*
 * Counts enhance-platform assists. Each "Assist" event whose first argument equals the enhance
 * platform id adds one "AssistCraftItemEnhance" count on the SkillHandler of this GameObject.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

/// <summary>
/// 物品改装功能
/// </summary>
public class Craft_ItemEnhance : MonoBehaviour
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
        // A non-string argument becomes null and never matches.
        string interactId = args[0] as string;
        if (interactId == "InteractData_Op_Plat_Enhance")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("AssistCraftItemEnhance");
        }
    }
}
