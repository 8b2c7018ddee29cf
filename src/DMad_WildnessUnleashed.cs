/*
 * When this symptom is added, forbids fresh food and adds the WildnessUnleashed recovery
 * enhancement, both bound to the triggering effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class DMad_WildnessUnleashed : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("CantUseFreshFood", effect);
        AnlingService.AddEffectBuff("WildnessUnleashedEnhanceRecoverEffect", effect);
    }

    public void OnRemove()
    {
    }
}
