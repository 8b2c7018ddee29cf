/*
 * On add, attaches the ReduceActionTime buff to the symptom's effect; removal does no work here.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_Adept : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("ReduceActionTime", effect);
    }
    public void OnRemove()
    {

    }
}
