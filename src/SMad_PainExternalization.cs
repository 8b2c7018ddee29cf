/*
 * Adds an attack-power percent buff that scales with the symptom count and shows the current total
 * in an inform.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SMad_PainExternalization : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseAttackPowerPercentPerSymptom", effect);

        // The shown value is the per-symptom percent times the current symptom count; for example,
        // 4 with 5 symptoms shows 20.
        float value = GetComponent<ConfigContainer>().GetConfigValueFloat("每个症状提高攻击力百分比") * AnlingService.GetCurrentSymptomCount();
        AnlingService.ShowIncreaseAttackPowerPercentInform(gameObject.name, SymptomLevelType.Moderate, value);
    }
    public void OnRemove()
    {

    }
}
