/*
 * When this symptom is added, registers a damage-defense reduction and HP recovery on hit while
 * mad, both bound to the triggering effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class DMad_SomaticMutation : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("ReduceDamageDefenseEffect", effect);
        AnlingService.AddEffectBuff("HitLifeRecoverHpWhenMad", effect);
    }

    public void OnRemove()
    {
    }
}
