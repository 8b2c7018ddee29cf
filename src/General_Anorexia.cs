/*
 * When this symptom is added, registers a food-use ban and copies the symptom's level onto that
 * buff.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class General_Anorexia:MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        var cantUseFoodBuff = AnlingService.AddEffectBuff("CantUseFoodBuff", effect) as CantUseFoodBuff;
        // Assumes the effect is a Symptom; any other type makes the cast null and the read throws.
        int level = (effect as Symptom).level;
        cantUseFoodBuff.level = level;
    }

    public void OnRemove()
    {
    }
}
