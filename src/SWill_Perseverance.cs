using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

/// <summary>
/// Adds a damage-taken percent reduction buff, sets its value from a single config entry, and shows
/// that value in an inform.
/// </summary>
public class SWill_Perseverance : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        ReduceDamageTakenPercentBuff buff = AnlingService.AddEffectBuff("ReduceDamageTakenPercent", effect) as ReduceDamageTakenPercentBuff;
        float value = GetComponent<ConfigContainer>().GetConfigValueFloat("降低受到的伤害百分比");
        buff.value = value;

        // The inform is keyed by the id of the effect read as an AdditionalEffect, not by
        // gameObject.name, and uses a fixed Moderate level.
        AnlingService.ShowReduceDamageTakenPercentInform((effect as AdditionalEffect).id, SymptomLevelType.Moderate, value);
    }
    public void OnRemove()
    {

    }
}
