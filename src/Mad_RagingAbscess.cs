/*
 * Adds an hourly hp-loss buff to the effect and sets its amount from the level config row for the
 * symptom's level.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class Mad_RagingAbscess : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        DropHpPerHourBuff buff = AnlingService.AddEffectBuff("DropHpPerHour", effect) as DropHpPerHourBuff;
        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>().GetConfigFloat("每小时减少生命值", level);


        // The float is truncated toward zero, so 5.5 becomes a loss of 5.
        buff.value = (int)value;
    }
    public void OnRemove()
    {

    }
}
