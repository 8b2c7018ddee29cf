/*
 * On add, attaches the HoldHandReduceCodyHealth buff to the symptom's effect; removal does no work
 * here.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class Mad_PathogenicBacteria : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("HoldHandReduceCodyHealth", effect);
    }
    public void OnRemove()
    {

    }

}
