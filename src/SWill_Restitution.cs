using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

/// <summary>
/// On add, attaches the RecoverHpPerHour buff to the symptom's effect; removal does no work here.
/// </summary>
public class SWill_Restitution : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("RecoverHpPerHour", effect);
    }
    public void OnRemove()
    {

    }
}
