/*
 * On add, attaches the IncreaseMovementSpeedWhenSneaking buff to the symptom's effect; removal
 * does no work in this receiver.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SGeneral_ImpulsiveAct : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseMovementSpeedWhenSneaking", effect);
    }
    public void OnRemove()
    {

    }
}
