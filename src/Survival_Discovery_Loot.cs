/*
 * Counts hidden-item finds. Each "CodyFound" event whose first argument is "HideItem" adds one
 * "CodySurvivalDiscoverySearch" count on this object's SkillHandler.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Survival_Discovery_Loot : MonoBehaviour
{
    private void Start()
    {
        Service.EventService.Register("CodyFound", OnCodyFound);
    }

    private void OnDestroy()
    {
        Service.EventService.UnRegister("CodyFound", OnCodyFound);
    }

    private void OnCodyFound(object[] args)
    {
        // A non-string argument becomes null and never matches "HideItem".
        string foundTypeStr = args[0] as string;
        if (foundTypeStr == "HideItem")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("CodySurvivalDiscoverySearch");
        }
    }
}
