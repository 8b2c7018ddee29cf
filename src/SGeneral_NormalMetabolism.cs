/*
 * On add, attaches the IncreaseUpperLimitPermanentlyPerHourWhenNoThirst buff to the symptom's
 * effect; OnRemove has nothing to undo.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_NormalMetabolism : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseUpperLimitPermanentlyPerHourWhenNoThirst", effect);
    }
    public void OnRemove()
    {

    }
}
