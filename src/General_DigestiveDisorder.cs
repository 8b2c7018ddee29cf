/*
 * When this symptom is added, registers a buff that increases the negative effect of decayed food.
 */
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

public class General_DigestiveDisorder : MonoBehaviour,
    ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AnlingService.AddEffectBuff("IncreaseDecayFoodNegativeEffect", effect);
    }

    public void OnRemove()
    {
    }
}
