/*
 * When this symptom is added, registers a buff that permanently lowers an upper limit when thirst
 * reaches zero. The size of the reduction is a per-level config value.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class General_InnerHeat : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var buff = AnlingService.AddEffectBuff
            ("ReduceUpperLimitPermanentlyWhenThirstyReachZero", effect) as ReduceUpperLimitPermanentlyWhenThirstyReachZeroBuff;

        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>()
            .GetConfigFloat("扣除的上限", level);
        // Truncated toward zero, so a configured 3.9 reduces the limit by 3.
        buff.value = (int)value;
    }

    public void OnRemove()
    {
    }
}
