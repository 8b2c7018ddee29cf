using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

/// <summary>
/// On add, attaches the ReduceInteractPointFoundDistance buff to the symptom's effect; OnRemove has
/// nothing to undo.
/// </summary>
public class Will_Dazzling : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("ReduceInteractPointFoundDistance", effect);
    }
    public void OnRemove()
    {

    }
}
