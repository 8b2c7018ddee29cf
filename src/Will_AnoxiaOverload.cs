using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

/// <summary>
/// On add, attaches the KillLifeReduceMovementSpeed buff to the symptom's effect; OnRemove has
/// nothing to undo.
/// </summary>
public class Will_AnoxiaOverload : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("KillLifeReduceMovementSpeed", effect);
    }
    public void OnRemove()
    {

    }
}
