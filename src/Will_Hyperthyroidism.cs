using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;

/// <summary>
/// Adds an attribute-drop buff and sets its hourly hunger amount from the level config row for the
/// symptom's level.
/// </summary>
public class Will_Hyperthyroidism : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        AdditionalAttributeDropBuff buff = AnlingService.AddEffectBuff("AdditionalAttributeDrop", effect) as AdditionalAttributeDropBuff;
        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>().GetConfigFloat("每小时增加的饥饿消耗", level);

        // The amount is truncated from the float, so 1.8 gives 1.
        buff.hunger = (int)value;
    }
    public void OnRemove()
    {

    }
}
