/*
 * Adds platform-use restriction buffs for a symptom, tied to its effect, with each severity level
 * adding one more restriction than the level before.
 */
using UnityEngine;

using Undying;
using Undying.Service;
using Undying.GameCharacter;

public class General_LostIntelligence : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        // The effect must be a Symptom, because its level decides how many restriction buffs are
        // attached.
        int level = (effect as Symptom).level;
        // Level 1 blocks two platforms, level 2 blocks three and level 3 blocks four; any other
        // level adds nothing.
        if(level == 1)
        {
            AnlingService.AddEffectBuff("CantUseDisassemblePlatform", effect);
            AnlingService.AddEffectBuff("CantUseToolPlatform", effect);
        }
        else if(level == 2)
        {
            AnlingService.AddEffectBuff("CantUseDisassemblePlatform", effect);
            AnlingService.AddEffectBuff("CantUseToolPlatform", effect);
            AnlingService.AddEffectBuff("CantUseCookPlatform", effect);
        }
        else if(level == 3)
        {
            AnlingService.AddEffectBuff("CantUseDisassemblePlatform", effect);
            AnlingService.AddEffectBuff("CantUseToolPlatform", effect);
            AnlingService.AddEffectBuff("CantUseCookPlatform", effect);
            AnlingService.AddEffectBuff("CantUseMedicinePlatform", effect);
        }
    }

    public void OnRemove()
    {

    }
}
