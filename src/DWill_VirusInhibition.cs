/*
 * When this symptom is added, moves the mad-onset hour earlier by a configured amount and adds a
 * daily damage-defense increase.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class DWill_VirusInhibition:MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var changeMadTimeBuff = AnlingService.AddEffectBuff("ChangeMadTime", effect) as ChangeMadTimeBuff;

        float changeMadTime = GetComponent<ConfigContainer>()
            .GetConfigValueFloat("发作提前时间");
        // The value is truncated before it is negated, so a config value of 2.5 gives changeHour
        // -2. This is the opposite sign to the positive shift in DMad_NocturnalColic.
        changeMadTimeBuff.changeHour = -(int)changeMadTime;
        
        AnlingService.AddEffectBuff("IncreaseDamageDefensePerDay", effect);
    }

    public void OnRemove()
    {
    }
}
