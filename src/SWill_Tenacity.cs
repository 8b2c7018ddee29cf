using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

/// <summary>
/// Adds a flat damage-taken reduction buff from a single config entry and shows the amount in an
/// inform.
/// </summary>
public class SWill_Tenacity : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        ReduceDamageTakenValueBuff buff = AnlingService.AddEffectBuff("ReduceDamageTakenValue", effect) as ReduceDamageTakenValueBuff;
        float value = GetComponent<ConfigContainer>().GetConfigValueFloat("受到的伤害降低值");
        buff.value = (int)value;

        // The inform gets the raw float while the buff holds the truncated int, so a configured
        // 2.5 is shown as 2.5 but stored as 2.
        AnlingService.ShowReduceDamageTakenPercentInform(gameObject.name, SymptomLevelType.Moderate, value);
    }
    public void OnRemove()
    {

    }

}
