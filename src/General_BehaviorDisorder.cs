/*
 * When this symptom is added, registers a buff that increases damage taken for each symptom.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class General_BehaviorDisorder : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseDamageTakenPerSymptom", effect);
    }

    public void OnRemove()
    {
    }
}
