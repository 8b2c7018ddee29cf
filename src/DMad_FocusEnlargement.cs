/*
 * When this symptom is added, registers three effect buffs for the triggering effect. It then
 * reads this GameObject's ConfigContainer and uses that value to set the per-symptom attack bonus
 * on the third buff.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class DMad_FocusEnlargement : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseSymptomOptionCount", effect);
        AnlingService.AddEffectBuff("IncreaseMandatoryChoiceCount", effect);
        var buff = AnlingService.AddEffectBuff("IncreaseAttackPowerValueWhenGetSymptom", effect)
            as IncreaseAttackPowerValueWhenGetSymptomBuff;

        float increaseAttackPowerValue = GetComponent<ConfigContainer>()
            .GetConfigValueFloat("每个症状增加的攻击力");
        // The float config value is truncated toward zero, so 2.9 becomes 2. If the returned buff
        // is not an IncreaseAttackPowerValueWhenGetSymptomBuff, the as-cast yields null and this
        // assignment throws.
        buff.value = (int)increaseAttackPowerValue;
    }

    public void OnRemove()
    {
    }
}
