/*
 * Counts demolition and downgrade assists. Each "Assist" event whose first argument appears in
 * interactIds adds one "AssistCraftFacilityDemolition" count on this object's SkillHandler.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_FacilityDemolition : MonoBehaviour
{
    private void Start()
    {
        Service.EventService.Register("Assist", OnAssist);
    }

    private void OnDestroy()
    {
        Service.EventService.UnRegister("Assist", OnAssist);
    }

    /// <summary>
    /// Three matching interaction ids; a list lookup compares whole strings.
    /// </summary>
    private List<string> interactIds = new List<string>()
    {
        "InteractData_Demolish_Window",
        "InteractData_Demolish_Door",
        "InteractData_Downgrade",
    };

    private void OnAssist(object[] args)
    {
        string interactId = args[0] as string;
        // Contains returns false for a null id, because the list holds no null entry.
        if (interactIds.Contains(interactId))
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("AssistCraftFacilityDemolition");
        }
    }
}
