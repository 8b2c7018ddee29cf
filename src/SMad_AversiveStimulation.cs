/*
 * Adds an attack-speed buff that scales per symptom and shows the current total in an inform.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SMad_AversiveStimulation : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseAttackSpeedPerSymptom", effect);

        // The shown value is the per-symptom percent times the symptom count at add time; for
        // example, 5 with 3 symptoms gives 15.
        float value = GetComponent<ConfigContainer>().GetConfigValueFloat("每个症状增加的攻击速度百分比") * AnlingService.GetCurrentSymptomCount();
        AnlingService.ShowIncreaseAttackSpeedInform(gameObject.name, SymptomLevelType.Moderate, value);
    }
    public void OnRemove()
    {

    }
}
