/*
 * On add, attaches the ReduceAttackPowerPerOccupiedBagSlot buff to the symptom's effect; OnRemove
 * has nothing to undo.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class General_Myositis : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("ReduceAttackPowerPerOccupiedBagSlot", effect);
    }
    public void OnRemove()
    {

    }
}
