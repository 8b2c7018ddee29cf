/*
 * When this symptom is added, allows interrupting madness and extends weak time according to the
 * number of declines.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class DWill_ReturnOfHumanity:MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("CanInterruptMad", effect);
        AnlingService.AddEffectBuff("ExtendWeakTimeAccordingToNumberOfDecline", effect);
        
    }

    public void OnRemove()
    {
    }
}
