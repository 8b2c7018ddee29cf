/*
 * Adds an attack-power percent buff that scales with Mad-category symptoms and shows the current
 * total in an inform.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

public class SMad_ViolentIntention : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseAttackPowerPercentPerBerserkSymptom", effect);

        // Only available symptoms of the Mad category are counted, so 3 such symptoms at 5 percent
        // each show 15.
        float value = GetComponent<ConfigContainer>().GetConfigValueFloat("每个狂化症状提升的攻击力百分比") * AnlingService.GetCurrenAvailableSymptomCountByCategory(SymptomCategoryType.Mad);
        AnlingService.ShowIncreaseAttackPowerPercentInform(gameObject.name, SymptomLevelType.Moderate, value);
    }
    public void OnRemove()
    {

    }
}
