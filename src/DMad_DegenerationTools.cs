/*
 * When this symptom is added, registers the "CantUseTool" effect buff through AnlingService and
 * binds it to the triggering effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class DMad_DegenerationTools : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("CantUseTool", effect);
    }

    public void OnRemove()
    {
    }
}
