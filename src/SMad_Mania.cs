/*
 * On add, attaches the IncreaseAttackPowerWhenBeHit buff to the symptom's effect; OnRemove has
 * nothing to undo.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SMad_Mania : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseAttackPowerWhenBeHit", effect);
    }
    public void OnRemove()
    {

    }
}
