/*
 * On add, attaches the AttackCantBeInterrupted buff to the symptom's effect; removal does no work
 * here.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SWill_Adamancy : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("AttackCantBeInterrupted", effect);
    }
    public void OnRemove()
    {

    }
}
