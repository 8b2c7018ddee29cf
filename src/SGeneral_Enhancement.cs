/*
 * On add, attaches the IncreaseDamageBuff buff to the symptom's effect; removal does no work in
 * this receiver.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SGeneral_Enhancement : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseDamageBuff", effect);
    }
    public void OnRemove()
    {

    }
}
