/*
 * On add, attaches the ConsumeDecayFoodBuff buff to the symptom's effect; removal does no work
 * here.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_AlienationOfTheGut : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("ConsumeDecayFoodBuff", effect);
    }
    public void OnRemove()
    {

    }
}
