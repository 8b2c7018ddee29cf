/*
 * Adds a buff that changes the mad time and sets its hour shift from the level config row for the
 * symptom's level.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class Will_Lassitude : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        ChangeMadTimeBuff buff = AnlingService.AddEffectBuff("ChangeMadTime", effect) as ChangeMadTimeBuff;
        int level = (effect as Symptom).level;
        // The config amount is negated before truncation, so 3.7 becomes -3.7 and then a
        // changeHour of -3.
        float value = -GetComponent<LevelConfigContainer>().GetConfigFloat("减少的安全活动时间", level);

        buff.changeHour = (int)value;
    }

    public void OnRemove()
    {

    }
}
