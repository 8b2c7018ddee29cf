/*
 * Reduces the hp cap with a buff sized from the level config row for the symptom's level.
 */
using UnityEngine;


using Undying;
using Undying.Service;
using Undying.GameCharacter;

using Undying.GameCharacter.Buff;

public class Mad_Withering : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        int level = (effect as Symptom).level;
        float value = GetComponent<LevelConfigContainer>().GetConfigFloat("生命值上限减少量", level);

        // The buff is created with its value already set, truncated from the float (4.9 gives 4),
        // before it is attached.
        AnlingService.AddEffectBuff(new ReduceHpUpperLimitBuff() { value = (int)value }, effect);
    }
    public void OnRemove()
    {

    }
}
