using System;
using Undying;
using Undying.GameData;

/// <summary>
/// One weapon's stats. WeaponId is the weapon item's id without the "Item_Weapon_" prefix; NameId
/// is the item id itself.
/// </summary>
[Serializable]
public class WeaponData : IGameData
{
    public string WeaponId;
    public string NameId;
    public WeaponAnimaType AnimaType;
    public AttackType AttackType;
    public AttackEffectType AttackEffectType;
    public float BaseAtk;
    public float BaseDistance;
    public float BaseActionSpeed = 1f;
    public float BaseInterval;
    public float BaseEnduDown;
    public float SoundRange;
    public float PushBackForce;
    public float Pause;
    public string BulletId;
    public bool AnlingCanUse = true;
    public bool AffectedByRain;

    public override string GetId() => WeaponId;
}
