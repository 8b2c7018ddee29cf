/*
 * When this symptom is added, reduces damage received while sneaking by a configured rate and
 * slows movement while sneaking. Both buffs are bound to the triggering effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class DWill_Huddle : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var reduceDamageReceivedWhenSneakingBuff = AnlingService
            .AddEffectBuff("ReduceDamageReceivedWhenSneaking", effect) as ReduceDamageReceivedWhenSneakingBuff;

        float reduceRate = GetComponent<ConfigContainer>().GetConfigValueFloat("减少受到的伤害百分比");
        // The rate is assigned as the raw float with no integer truncation. If the returned buff
        // is another type, the as-cast yields null and this assignment throws.
        reduceDamageReceivedWhenSneakingBuff.damageReduceRate = reduceRate;

        AnlingService.AddEffectBuff("ReduceMovementSpeedWhenSneaking", effect);
    }

    public void OnRemove()
    {
    }
}
