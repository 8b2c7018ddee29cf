/*
 * Shortens the durations of current symptoms by a config percent once, at add time, and shows that
 * percent in an inform.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_Vitality : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        float value = GetComponent<ConfigContainer>().GetConfigValueFloat("降低症状持续时间百分比");
        // No buff is attached, so the reduction applies only to symptoms present when this one is
        // added.
        AnlingService.ReduceDurationOfCurrentSymptoms(value);

        AnlingService.ShowReduceSymptomDurationPercentInform(gameObject.name, SymptomLevelType.Moderate, value);
    }
    public void OnRemove()
    {

    }
}
