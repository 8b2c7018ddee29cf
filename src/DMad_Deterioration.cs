/*
 * When this symptom is added, registers the "AddAdditionalSymptom" effect buff through
 * AnlingService, bound to the triggering effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class DMad_Deterioration : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("AddAdditionalSymptom", effect);
    }

    public void OnRemove()
    {
    }
}
