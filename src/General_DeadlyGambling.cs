/*
 * When this symptom is added, asks AnlingService to replace every current symptom at random. No
 * buff is registered here.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class General_DeadlyGambling : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.ReplaceAllSymptomRandomly();
    }

    public void OnRemove()
    {
    }
}
