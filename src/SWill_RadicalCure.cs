using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

/// <summary>
/// On add, attaches the IncreaseHpUpperLimitWhenCureSymptom buff to the symptom's effect; removal
/// does no work in this receiver.
/// </summary>
public class SWill_RadicalCure : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseHpUpperLimitWhenCureSymptom", effect);
    }
    public void OnRemove()
    {

    }
}
