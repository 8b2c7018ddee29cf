/*
 * Adds a sight-reduction buff, then sets the minimap's SightDistanceDirty flag once the buff is in
 * place.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class Will_Hypopsia : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("ReduceSight", effect);

        MiniMapService.SightDistanceDirty = true;
    }
    public void OnRemove()
    {

    }
}
