/*
 * Adds an hp-cost buff to the effect and sets its cost from the level config row for the symptom's
 * level.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

using Undying.GameCharacter.Buff;

public class General_WoundLaceration : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        HelpCodyCostHpBuff buff = AnlingService.AddEffectBuff("HelpCodyCostHp", effect) as HelpCodyCostHpBuff;
        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>().GetConfigFloat("消耗的生命值", level);

        // Truncated toward zero, so a configured 4.8 costs 4.
        buff.hpCost = (int)value;
    }
    public void OnRemove()
    {

    }
}
