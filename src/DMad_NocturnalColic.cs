/*
 * When this symptom is added, shifts the mad-onset hour by a configured amount and adds a buff
 * that drops HP at night. Both buffs are bound to the triggering effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class DMad_NocturnalColic:MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var changeMadTimeBuff = AnlingService.AddEffectBuff("ChangeMadTime", effect) as ChangeMadTimeBuff;

        float changeMadTime = GetComponent<ConfigContainer>()
            .GetConfigValueFloat("发作时间");
        // The config float is truncated to a positive hour shift, so 3.7 gives changeHour 3.
        changeMadTimeBuff.changeHour = (int)changeMadTime;
        
        AnlingService.AddEffectBuff("DropHpAtNight", effect);
    }

    public void OnRemove()
    {
    }
}
