/*
 * When this symptom is added, registers the "SymptomSevere" effect buff, bound to the triggering
 * effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class General_Aggravation:MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("SymptomSevere", effect);
    }

    public void OnRemove()
    {
    }
}
