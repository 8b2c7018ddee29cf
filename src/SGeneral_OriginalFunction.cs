/*
 * On add, attaches the OriginalFunctionEnhanceRecoverEffect buff to the symptom's effect; OnRemove
 * has nothing to undo.
 */
using UnityEngine;

using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class SGeneral_OriginalFunction : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("OriginalFunctionEnhanceRecoverEffect", effect);
    }
    public void OnRemove()
    {

    }
}
