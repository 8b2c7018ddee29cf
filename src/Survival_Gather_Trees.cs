/*
 * Listens to Study from Start until OnDestroy. Studying the branch-breaking interaction advances
 * one study counter on the SkillHandler of the same GameObject.
 */
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_Gather_Trees : MonoBehaviour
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
        if (interactId == "InteractData_BreakBranch")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalGatherTrees");
        }
    }
}
