/*
 * When this symptom is added, lowers the symptom option count and the mandatory choice count, and
 * reduces damage taken whenever a symptom is removed.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class DWill_FocusReduction : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("ReduceSymptomOptionCount", effect);
        AnlingService.AddEffectBuff("ReduceMandatoryChoiceCount", effect);
        AnlingService.AddEffectBuff("ReduceDamageTakenWhenRemoveSymptom", effect);
    }

    public void OnRemove()
    {
    }
}
