/*
 * Counts demolition and downgrade study. Each "Study" event whose first argument appears in
 * interactIds adds one "StudyCraftFacilityDemolition" count on this object's SkillHandler.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_FacilityDemolition_Assist : MonoBehaviour
{
    private void Start()
    {
        Service.EventService.Register("Study", OnStudy);
    }

    private void OnDestroy()
    {
        Service.EventService.UnRegister("Study", OnStudy);
    }

    /// <summary>
    /// Three matching interaction ids, compared as whole strings.
    /// </summary>
    private List<string> interactIds = new List<string>()
    {
        "InteractData_Demolish_Window",
        "InteractData_Demolish_Door",
        "InteractData_Downgrade",
    };

    private void OnStudy(object[] args)
    {
        string interactId = args[0] as string;
        // A non-string argument arrives as null, which Contains does not find, so nothing is
        // recorded.
        if (interactIds.Contains(interactId))
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudyCraftFacilityDemolition");
        }
    }
}
