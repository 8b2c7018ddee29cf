using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

/// <summary>
/// When this symptom is added, drops HP every hour while hungry, using the per-level hourly amount
/// from the LevelConfigContainer.
/// </summary>
public class General_GastricUlcer : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var dropHpWhenHungryBuff = AnlingService.AddEffectBuff
            ("DropHpWhenHungry", effect) as DropHpWhenHungryBuff;

        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>()
            .GetConfigFloat("每小时扣除生命值", level);
        // The amount is stored untruncated as a float, unlike the int used by General_FearOfCold.
        dropHpWhenHungryBuff.dropHpPerHour = value;
    }

    public void OnRemove()
    {
    }
}
