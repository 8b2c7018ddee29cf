/*
 * When this symptom is added, registers the "SymptomImmunity" effect buff, bound to the triggering
 * effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class DWill_ResidualImmunity : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("SymptomImmunity", effect);
    }

    public void OnRemove()
    {
    }
}
