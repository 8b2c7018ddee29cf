/*
 * When this symptom is added, registers four buffs bound to the triggering effect: more attack and
 * a lower HP cap while mad, a longer mad time per decline, and body control while mad.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class DMad_RemnantsOfHumanity : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseAttackPowerWhenMad", effect);
        AnlingService.AddEffectBuff("ReduceHpUpperLimitWhenMad", effect);
        AnlingService.AddEffectBuff("ExtendMadTimePerDecline", effect);
        AnlingService.AddEffectBuff("CanControlBodyWhenMad", effect);
    }

    public void OnRemove()
    {
    }
}
