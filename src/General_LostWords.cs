/*
 * When the symptom is added, attaches the CantTalk buff to its effect; removal does no work here.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class General_LostWords : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("CantTalk", effect);
    }
    public void OnRemove()
    {

    }

}
