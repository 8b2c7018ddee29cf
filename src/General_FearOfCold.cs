/*
 * When this symptom is added, drops HP every hour while in rain. The hourly amount is a per-level
 * config value truncated to an int.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class General_FearOfCold : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var buff = AnlingService.AddEffectBuff("DropHpInRainBuff", effect) as DropHpInRainBuff;
        int level = (effect as Symptom).level;

        float value = GetComponent<LevelConfigContainer>()
            .GetConfigFloat("每小时减少生命值", level);
        buff.hpDropPerHour = (int)value;
    }

    public void OnRemove()
    {
    }
}
