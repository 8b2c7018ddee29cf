/*
 * Builds a bag-capacity reduction buff whose slot count comes from the level config for the
 * symptom's level, then attaches it to the effect.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

using Undying.GameCharacter.Buff;

public class General_Weakness : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        ReduceBagCapacityBuff buff = new ReduceBagCapacityBuff();
        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>().GetConfigFloat("减少背包格子数量", level);

        // Both fields are set before the buff is handed over; remainTime is -1 here.
        buff.remainTime = -1;
        // Slots are truncated from the float, so 3.6 gives 3.
        buff.reducedSlotCount = (int)value;

        AnlingService.AddEffectBuff(buff, effect);
    }
    public void OnRemove()
    {

    }
}
