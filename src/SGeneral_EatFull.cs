/*
 * On add, attaches the RecoverHpWhenSatiatedBuff buff to the symptom's effect; OnRemove has
 * nothing to undo.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_EatFull : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("RecoverHpWhenSatiatedBuff", effect);
    }
    public void OnRemove()
    {

    }
}
