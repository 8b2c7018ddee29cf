/*
 * When this symptom is added, adds a cough buff whose interval in minutes is looked up per symptom
 * level in the LevelConfigContainer.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class General_Cough : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var coughBuff = AnlingService.AddEffectBuff("Cough", effect) as CoughBuff;
        int level = (effect as Symptom).level;

        float value = GetComponent<LevelConfigContainer>()
            .GetConfigFloat("咳嗽间隔时间", level);
        // The per-level float is truncated, so a configured 12.8 minutes becomes 12.
        coughBuff.coughIntervalInMinutes = (int)value;
    }

    public void OnRemove()
    {
    }
}
