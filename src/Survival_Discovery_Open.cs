/*
 * Counts study of storage points. Each "Study" event whose first argument is the
 * open-storage-point id adds one "StudySurvivalDiscoveryOpen" count on this object's SkillHandler.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Survival_Discovery_Open : MonoBehaviour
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
        // A non-string argument becomes null and never matches.
        string interactId = args[0] as string;
        if (interactId == "InteractData_Open_StoragePoint")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalDiscoveryOpen");
        }
    }
}
