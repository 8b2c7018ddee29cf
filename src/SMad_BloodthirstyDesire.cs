/*
 * On add, attaches the RecoverHpPercentWhenKillLife buff to the symptom's effect; removal does no
 * work in this receiver.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SMad_BloodthirstyDesire : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("RecoverHpPercentWhenKillLife", effect);
    }
    public void OnRemove()
    {

    }

}
