/*
 * When this symptom is added, lowers the thirst cap by a per-level config amount, building the
 * buff locally and then registering it.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class General_Drain : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var buff = new ReduceThirstyUpperLimitBuff();
        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>()
            .GetConfigFloat("口渴值上限减少量", level);
        // The value is set before AddEffectBuff registers the buff, so it is already in place when
        // the buff is attached. Truncation turns 5.6 into 5.
        buff.value = (int)value;
        AnlingService.AddEffectBuff(buff, effect);
    }

    public void OnRemove()
    {
    }
}
