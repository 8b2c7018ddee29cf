/*
 * When this symptom is added, cuts attack power by a percent while mad and adds the
 * "CantHurtCodyWhenMad" buff.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class DWill_ResidualSelfControl : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("ReduceAttackPowerPercentWhenMad", effect);
        AnlingService.AddEffectBuff("CantHurtCodyWhenMad", effect);
    }

    public void OnRemove()
    {
    }
}
