/*
 * On add, attaches the RandomRecoverWhenUseMedication buff to the symptom's effect; removal does
 * no work in this receiver.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SWill_GoodMedicine : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("RandomRecoverWhenUseMedication", effect);
    }
    public void OnRemove()
    {

    }

}
