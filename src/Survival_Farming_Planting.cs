/*
 * Listens to Study from Start until OnDestroy. Studying any of three planting interactions, exact
 * string matches on args[0], advances one study counter on the SkillHandler of the same object.
 */
using Undying;
using Undying.Service;
using UnityEngine;

public class Survival_Farming_Planting : MonoBehaviour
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
        if (interactId == "InteractData_Plant_Flowerpot" || interactId == "InteractData_Plant_PotatoField" || interactId == "InteractData_Plant_HerbPlanter")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalFarmingPlanting");
        }
    }
}
