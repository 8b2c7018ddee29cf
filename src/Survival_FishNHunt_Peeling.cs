using Undying;
using Undying.Service;
using UnityEngine;

/// <summary>
/// Listens to Study from Start until OnDestroy. Studying a rabbit peel and studying a crow peel
/// each advance their own counter, chosen by an exact match on args[0].
/// </summary>
public class Survival_FishNHunt_Peeling : MonoBehaviour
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
        if (interactId == "InteractData_Peel_Rabbit")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalFishNHuntPeelingRabbit");
        }

        if (interactId == "InteractData_Peel_Crow")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("StudySurvivalFishNHuntPeelingCrow");
        }
    }
}
