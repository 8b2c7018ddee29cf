namespace Undying
{
    public enum WeaponAnimaType
    {
        attack,
        shield_attack,
        dual_weapon_attack,
        OneHandCommon,
        TwoHandCommon,
        PistolCommon,
        ShotGun,
        Knife,
        WarSword,
        WoodenFish,
        WoodenSword,
        TwoHandChainSaw,
        Handgun,
        handgun = Handgun,
        Rifle,
        LGun = Rifle,
        // Anling's aim animations are named from these (Aim_Slingshot). With more than 32 names the
        // runtime finds a value's name by binary search, which lands on the second name given 14.
        slingshot = 14,
        Slingshot = slingshot,
        ShortArms,
        LongArms,
        longArms = LongArms,
        ShowShield,
        Sword,
        Javelin,
        Bow,
        Staff,
        Chainsaw,
        GrenadeLauncher,
        RocketLauncher,
        Handgun_Alt,
        SpearKnife,
        DoubleHand,
        Effect_Fire_Alt,
        Bow_Alt,
        PeachWoodSword,
    }
}
