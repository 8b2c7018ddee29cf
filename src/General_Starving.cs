/*
 * Builds a buff that lowers the hunger cap, sizes it from the level config row for the symptom's
 * level, and attaches it to the effect.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

using Undying.GameCharacter.Buff;

public class General_Starving : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        ReduceHungerUpperLimitBuff buff = new ReduceHungerUpperLimitBuff();
        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>().GetConfigFloat("饥饿值上限减少量", level);


        // The float config value is truncated toward zero, so 12.9 becomes 12.
        buff.value = (int)value;
        AnlingService.AddEffectBuff(buff, effect);
    }
    public void OnRemove()
    {

    }
}
