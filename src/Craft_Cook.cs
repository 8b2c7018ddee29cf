/*
 * Counts cooking-station assists. Each "Assist" event whose first argument is one of four listed
 * interaction ids adds one "AssistCraftCook" count on the SkillHandler of this GameObject.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_Cook : MonoBehaviour
{
    private void Start()
    {
        Service.EventService.Register("Assist", OnAssist);
    }

    private void OnDestroy()
    {
        // Removes the same handler that Start registered, so the event no longer reaches a
        // destroyed component.
        Service.EventService.UnRegister("Assist", OnAssist);
    }

    private void OnAssist(object[] args)
    {
        // A first argument that is not a string becomes null and matches none of the ids, so
        // nothing is recorded.
        string interactId = args[0] as string;
        if (interactId == "InteractData_Op_Plat_Food"
            || interactId == "InteractData_Op_Plat_Picnic"
            || interactId == "InteractData_Op_Plat_Bonfire"
            || interactId == "InteractData_Op_Plat_Grind")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("AssistCraftCook");
        }
    }
}
