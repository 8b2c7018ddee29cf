using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

/// <summary>
/// When this symptom is added, strips the player's equipment and then bans weapon classes
/// cumulatively by level. Level 1 bans handguns, level 2 adds one-hand weapons, and level 3 adds
/// two-hand weapons.
/// </summary>
public class General_LostHarmonious : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        //强制卸下武器
        AnlingService.EnsureNoEquipment();

        // Unequipping above runs for every level. A level outside 1 to 3 therefore removes
        // equipment but adds no ban.
        int level = (effect as Symptom).level;
        if (level == 1)
        {
            AnlingService.AddEffectBuff("CantUseHandgun", effect);
        }
        else if (level == 2)
        {
            AnlingService.AddEffectBuff("CantUseHandgun", effect);
            AnlingService.AddEffectBuff("CantUseOneHandWeapon", effect);
        }
        else if (level == 3)
        {
            AnlingService.AddEffectBuff("CantUseHandgun", effect);
            AnlingService.AddEffectBuff("CantUseOneHandWeapon", effect);
            AnlingService.AddEffectBuff("CantUseTwoHandWeapon", effect);
        }
    }

    public void OnRemove()
    {
    }
}
