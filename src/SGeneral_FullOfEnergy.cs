/*
 * On add, attaches the IncreaseBagCapacityBuff buff to the symptom's effect; OnRemove has nothing
 * to undo.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_FullOfEnergy : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseBagCapacityBuff", effect);
    }
    public void OnRemove()
    {

    }

}
