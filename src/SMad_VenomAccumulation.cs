/*
 * Adds a flat attack-power buff that scales per symptom and shows the current total in an inform.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SMad_VenomAccumulation : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseAttackPowerValuePerSymptom", effect);

        // The per-symptom amount is multiplied by the current count and then truncated for the
        // inform, so 2.5 with 3 symptoms shows 7.
        float value = GetComponent<ConfigContainer>().GetConfigValueFloat("每个症状提升的攻击力") * AnlingService.GetCurrentSymptomCount();
        AnlingService.ShowIncreaseAttackPowerValueInform(gameObject.name, SymptomLevelType.Moderate, (int)value);
    }
    public void OnRemove()
    {

    }
}
