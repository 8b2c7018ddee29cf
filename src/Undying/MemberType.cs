namespace Undying
{
    /// <summary>
    /// The game's characters. Several names stand for the same one: the first commit means Anling
    /// by MainHero/Player/MainPlayer/Mother, Cody by Undying/Undead/Character1, and "nobody" by
    /// None/Invalid/Unknow, which its callers test as (MemberType)(-1).
    /// </summary>
    public enum MemberType
    {
        None = -1,
        Invalid = None,
        Unknow = None,
        Anling = 0,
        MainHero = Anling,
        Player = Anling,
        MainPlayer = Anling,
        Mother = Anling,
        Profi = Anling,
        MainPlayerSiye = Anling,
        Cody = 1,
        Undying = Cody,
        Undead = Cody,
        Character1 = Cody,
        MainPlayerCody = Cody,
        MainRole = 2,
        Amy,
        Zombie,
        All,
        CodyZombie,
        XiaoMei
    }
}
