/*
 * On add, attaches the RecoverHpWhenUseFreshFood buff to the symptom's effect; OnRemove has
 * nothing to undo.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_GastrointestinalRelief : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("RecoverHpWhenUseFreshFood", effect);
    }
    public void OnRemove()
    {

    }
}
