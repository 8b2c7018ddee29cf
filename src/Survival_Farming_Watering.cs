/*
 * Listens to Study from Start until OnDestroy. When args[0] names either of two watering
 * interactions, it advances one study counter on the SkillHandler of the same GameObject.
 */
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_Farming_Watering : MonoBehaviour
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
        if (interactId == "InteractData_Water_PotatoField" || interactId == "InteractData_Water_Flowerpot")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalFarmingWatering");
        }
    }
}
