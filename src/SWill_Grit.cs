/*
 * Adds a damage-taken reduction buff that scales with Will-category symptoms and shows the current
 * reduction in an inform.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SWill_Grit : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("ReduceDamageTakenPercentPerWillSymptom", effect);

        // The shown value is 0.04 per available Will symptom and is computed here rather than read
        // from config; for example, 3 symptoms give 0.12.
        AnlingService.ShowReduceDamageTakenPercentInform(gameObject.name, SymptomLevelType.Moderate, AnlingService.GetCurrenAvailableSymptomCountByCategory(SymptomCategoryType.Will) * 0.04f);
    }
    public void OnRemove()
    {

    }
}
