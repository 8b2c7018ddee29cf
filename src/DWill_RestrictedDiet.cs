/*
 * When this symptom is added, forbids decayed food and strengthens the effect of fresh food, both
 * bound to the triggering effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class DWill_RestrictedDiet : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("CantUseDecayFood", effect);
        AnlingService.AddEffectBuff("EnhanceFreshFoodEffect", effect);
    }

    public void OnRemove()
    {
    }
}
