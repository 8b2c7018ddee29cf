/*
 * When this symptom is added, registers the "DirectKill" effect buff through AnlingService and
 * binds it to the triggering effect.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class DMad_DesperateSlaughter : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("DirectKill", effect);
    }

    public void OnRemove()
    {
    }
}
