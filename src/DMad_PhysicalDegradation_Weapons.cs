/*
 * When this symptom is added, strips the main player's equipment, bans all three weapon classes
 * and makes attacking cost HP. The main player must implement IMainPlayerAnling, or the cast
 * yields null and the call throws.
 */
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using UnityEngine;

public class DMad_PhysicalDegradation_Weapons : MonoBehaviour, ISymptomEventReceiver
{
    public void OnAdd(Effect effect)
    {
        //强制卸下武器
        (CharacterService.GetMainPlayer() as IMainPlayerAnling).EnsureNoEquipment();
        // Unequipping runs first, so the weapon bans apply to a player who is already holding
        // nothing.
        AnlingService.AddEffectBuff("CantUseHandgun", effect);
        AnlingService.AddEffectBuff("CantUseOneHandWeapon", effect);
        AnlingService.AddEffectBuff("CantUseTwoHandWeapon", effect);

        AnlingService.AddEffectBuff("AttackReduceHp", effect);
    }

    public void OnRemove()
    {
    }
}
