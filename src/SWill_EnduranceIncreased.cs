/*
 * On add, attaches the TravelNotCostTimeWhenBagEmpty buff to the symptom's effect; removal does no
 * work in this receiver.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SWill_EnduranceIncreased : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("TravelNotCostTimeWhenBagEmpty", effect);
    }
    public void OnRemove()
    {

    }
}
