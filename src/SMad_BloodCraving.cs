/*
 * On add, attaches the RecoverHungerThirstyWhenDirectKill buff to the symptom's effect; removal
 * does no work in this receiver.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SMad_BloodCraving : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("RecoverHungerThirstyWhenDirectKill", effect);
    }
    public void OnRemove()
    {

    }

}
