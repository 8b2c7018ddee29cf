using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

/// <summary>
/// On add, attaches the CureAdditionalSymptom buff to the symptom's effect; OnRemove has nothing to
/// undo.
/// </summary>
public class SWill_SpecialCurativeEffect : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("CureAdditionalSymptom", effect);
    }
    public void OnRemove()
    {

    }
}
