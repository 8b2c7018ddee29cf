/*
 * Adds a buff that reduces damage taken while sneaking, with its rate copied from a serialized
 * constant asset.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

using UnityAtoms.BaseAtoms;

public class SGeneral_BearWithholding : MonoBehaviour, ISymptomEventReceiver
{
    /// <summary>
    /// The rate source: its Value is read each time the symptom is added.
    /// </summary>
    public FloatConstant reduceDamageReceiveRate;

    public void OnAdd(Effect effect)
    {
        (AnlingService.AddEffectBuff("ReduceDamageReceivedWhenSneaking", effect) as ReduceDamageReceivedWhenSneakingBuff).damageReduceRate = reduceDamageReceiveRate.Value;
    }
    public void OnRemove()
    {

    }
}
