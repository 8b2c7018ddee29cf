/*
 * When this symptom is added, lowers the hunger and thirst caps while mad and adds hunger and
 * thirst recovery on hit.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class DMad_ZombiePhysiology : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("ReduceHungerThirstyUpperLimitWhenMad", effect);
        AnlingService.AddEffectBuff("HitLifeRecoverHungerThirsty", effect);
    }

    public void OnRemove()
    {
    }
}
