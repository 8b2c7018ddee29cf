/*
 * On add, attaches the RecoverHpWhenNoThirstBuff buff to the symptom's effect; OnRemove has
 * nothing to undo.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_DrinkFull : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("RecoverHpWhenNoThirstBuff", effect);
    }
    public void OnRemove()
    {

    }
}
