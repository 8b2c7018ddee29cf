/*
 * When this symptom is added, registers a buff that increases the time cost of travel.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class General_Gout : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseTravelTimeCost", effect);
    }

    public void OnRemove()
    {
    }
}
