/*
 * On add, attaches the PrecisionShootingNotNeedCharge buff to the symptom's effect; OnRemove has
 * nothing to undo.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_Accurate : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("PrecisionShootingNotNeedCharge", effect);
    }
    public void OnRemove()
    {

    }
}
