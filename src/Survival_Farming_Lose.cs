/*
 * Whenever a Study event carries either of two listed interaction ids, it advances one study
 * counter on the SkillHandler of the same object; the handler lives from Start to OnDestroy.
 */
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_Farming_Lose : MonoBehaviour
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
        if (interactId == "InteractData_Lose_PotatoField" || interactId == "InteractData_Lose_Flowerpot")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalFarmingLose");
        }
    }
}
