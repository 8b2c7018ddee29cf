/*
 * When this symptom is added, forbids fighting and adds an enhanced recovery effect, both bound to
 * the triggering effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class DWill_CautiousHealing : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("CantFight", effect);
        AnlingService.AddEffectBuff("EnhancedRecoveryEffect", effect);
    }

    public void OnRemove()
    {
    }
}
