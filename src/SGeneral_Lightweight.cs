/*
 * On add, attaches the FastMoveBuff buff to the symptom's effect; removal does no work in this
 * receiver.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SGeneral_Lightweight : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("FastMoveBuff", effect);
    }
    public void OnRemove()
    {

    }
}
