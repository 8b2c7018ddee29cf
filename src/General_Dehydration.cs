/*
 * When this symptom is added, drops HP hourly while thirsty. The hourly amount comes from the
 * LevelConfigContainer entry for the symptom's level.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class General_Dehydration : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var buff = AnlingService.AddEffectBuff("DropHpWhenThirsty", effect) as DropHpWhenThirstyBuff;
        int level = (effect as Symptom).level;

        float value = GetComponent<LevelConfigContainer>()
            .GetConfigFloat("每小时扣除生命值", level);
        // The amount is stored as a float, so fractional hourly drops such as 1.5 are kept.
        buff.dropHpPerHour = value;
    }

    public void OnRemove()
    {
    }
}
