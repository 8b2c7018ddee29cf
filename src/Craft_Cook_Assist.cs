/*
 * Counts cooking-station study. Each "Study" event whose first argument is one of four listed
 * interaction ids adds one "StudyCraftCook" count on the SkillHandler of this GameObject.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_Cook_Assist : MonoBehaviour
{
    private void Start()
    {
        Service.EventService.Register("Study", OnStudy);
    }

    private void OnDestroy()
    {
        // Removes the same handler that Start registered, so the event stops reaching this
        // component after it is destroyed.
        Service.EventService.UnRegister("Study", OnStudy);
    }

    private void OnStudy(object[] args)
    {
        // A non-string argument becomes null and matches no id.
        string interactId = args[0] as string;
        if (interactId == "InteractData_Op_Plat_Food"
            || interactId == "InteractData_Op_Plat_Picnic"
            || interactId == "InteractData_Op_Plat_Bonfire"
            || interactId == "InteractData_Op_Plat_Grind")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudyCraftCook");
        }
    }
}
