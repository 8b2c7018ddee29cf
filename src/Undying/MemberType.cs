namespace Undying
{
    public enum MemberType
    {
        Anling,
        Cody,
        None,
        Unknow,
        Player,
        Profi,
        Mother,
        MainPlayerSiye,
        MainPlayerCody,
        Invalid,
        MainRole,
        Amy,
        Zombie,
        All,
        MainPlayer,
        Character1,
        CodyZombie,
        MainHero,
        Undying,
        Undead,
        XiaoMei
    }
}
