using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

/// <summary>
/// When this symptom is added, increases damage received by a per-level percent read from the
/// LevelConfigContainer.
/// </summary>
public class General_Fragile : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var increaseDamageReceivedBuff = AnlingService.AddEffectBuff
            ("IncreaseDamageReceived", effect) as IncreaseDamageReceivedBuff;

        int level = (effect as Symptom).level;
        float percent = GetComponent<LevelConfigContainer>()
            .GetConfigFloat("增加受到的伤害百分比", level);
        // The percent is copied as the raw float. Its scale, fraction or whole number, follows
        // whatever the config stores.
        increaseDamageReceivedBuff.rate = percent;
    }

    public void OnRemove()
    {
    }
}
