/*
 * Adds an hourly hp-loss buff to the effect, with its amount taken from the level config row for
 * the symptom's level.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class Mad_WoundDehiscence : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        DropHpPerHourBuff buff = AnlingService.AddEffectBuff("DropHpPerHour", effect) as DropHpPerHourBuff;
        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>().GetConfigFloat("每小时减少生命值", level);


        // Truncated toward zero, so a configured 3.7 drops 3 hp.
        buff.value = (int)value;
    }
    public void OnRemove()
    {

    }
}
