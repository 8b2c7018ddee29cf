/*
 * On add, attaches the RecoverHpInHomeBuff buff to the symptom's effect; removal does no work
 * here.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_Warmth : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("RecoverHpInHomeBuff", effect);
    }
    public void OnRemove()
    {

    }
}
