/*
 * When this symptom is added, reduces both attack power and damage received while weak, both bound
 * to the triggering effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class DWill_TurtleBreath : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("ReduceAttackPowerWhenWeak", effect);
        AnlingService.AddEffectBuff("ReduceDamageReceivedWhenWeak", effect);
    }

    public void OnRemove()
    {
    }
}
