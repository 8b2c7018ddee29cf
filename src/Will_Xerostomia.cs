/*
 * On add, attaches an AdditionalAttributeDrop buff and sets its thirsty amount from the level
 * config entry for the symptom's level, truncated to int so 2.9 gives 2. OnRemove does nothing.
 */
using Undying;
using Undying.GameCharacter;
using UnityEngine;
using UnityEngine.Events;
using Service = Undying.Service;
using Random = UnityEngine.Random;

public class Will_Xerostomia : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var buff = Service.AnlingService.AddEffectBuff("AdditionalAttributeDrop",
            effect) as Undying.GameCharacter.Buff.AdditionalAttributeDropBuff;
        var level = (effect as Symptom).level;
        var value = GetComponent<LevelConfigContainer>().GetConfigFloat("每小时增加的口渴消耗", level);
        buff.thirsty = (int)value;
    }

    public void OnRemove()
    {
    }
}
