/*
 * On add, attaches the VomitingWhenOpenTrash buff to the symptom's effect; removal does no work
 * here.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class General_Nausea : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("VomitingWhenOpenTrash", effect);
    }
    public void OnRemove()
    {

    }
}
