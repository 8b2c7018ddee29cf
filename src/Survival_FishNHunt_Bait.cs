/*
 * A Study event whose interaction id exactly equals the fish-net bait id advances one study
 * counter; the handler is registered in Start and removed in OnDestroy.
 */
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_FishNHunt_Bait : MonoBehaviour
{
    private void Start()
    {
        EventService.Register("Study", OnStudy);
    }

    private void OnDestroy()
    {
        EventService.UnRegister("Study", OnStudy);
    }

    private void OnStudy(object[] args)
    {
        string interactId = args[0] as string;
        if (interactId == "InteractData_Put_FishNet_Bait")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalFishNHuntBait");
        }
    }
}
