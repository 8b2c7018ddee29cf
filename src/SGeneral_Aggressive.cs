/*
 * Adds a flat attack-power buff whose amount comes from a single config entry rather than a
 * per-level table, and shows an inform about it.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SGeneral_Aggressive : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        IncreaseAttackPowerValueBuff buff = AnlingService.AddEffectBuff("IncreaseAttackPowerValue", effect) as IncreaseAttackPowerValueBuff;
        float value = GetComponent<ConfigContainer>().GetConfigValueFloat("提高的攻击力");
        buff.value = (int)value;

        // The inform passes a fixed Moderate level and the same truncated value that was given to
        // the buff.
        AnlingService.ShowIncreaseAttackPowerValueInform(gameObject.name, SymptomLevelType.Moderate, (int)value);
    }
    public void OnRemove()
    {

    }
}
